using System;
using System.Collections.Generic;
using Newtonsoft.Json;


namespace LanvaTix.Models
{

    /// <summary>
    /// Request/reply envelope. Parameters is positional, so the meaning of each index depends on
    /// RequestType.
    /// </summary>
    public class ClientDTO
    {

        public bool DataNotAvailable;

        public Guid ClientRequestID { get; set; }


        public bool IsReply { get; set; }

        public bool TimedOut { get; set; }

        /// <summary>
        /// One of "Query", "Assignment", "Order", "Closure", "Register".
        /// </summary>
        public string RequestType { get; set; }

        /// <summary>
        /// Computer Name
        /// </summary>
        public string ClientName { get; set; }  


        public DateTime TimeStamp { get; set; }

        public string ErrorMessage { get; set; } = "";


        public string EmployeeId { get; set; } = "NotSet";

        public string SoftwareVersion { get; set; } = "NotSet";

        /// <summary>
        /// For Query:
        /// [0] = SkuNum
        /// [1] = "Inventory" or "Buying" or "Some Other Query Type"
        /// [2] = Guid of order
        /// [3] = Guid of the session
        /// For Assignment:
        /// [0] = SkuNum
        /// [1] = Quantity
        /// [2] = Guid of the order
        /// [3] = Guid of the session
        /// </summary>
        public List<string> Parameters = new List<string>();

        /// <summary>
        /// Response Data.
        /// </summary>
        public List<Object> ResponseObjects = new List<object>();

        /// <summary>
        /// Leaves ClientRequestID as Guid.Empty and keeps the empty lists and "NotSet" defaults.
        /// </summary>
        public ClientDTO()
        {

        }

        
        /// <summary>
        /// Each call gets a fresh ClientRequestID. TimeStamp is not set here.
        /// </summary>
        public ClientDTO(string employeeName, string softwareVersion, string newRequestType, List<string> newParameters, object obj)
        {
            ClientRequestID = Guid.NewGuid();

            EmployeeId = employeeName;
            // ClientName carries a "Mobile:" prefix ahead of the employee name, not a computer
            // name.
            ClientName = "Mobile:" + employeeName;
            SoftwareVersion = softwareVersion;
            RequestType = newRequestType;

            // A null obj keeps ResponseObjects empty rather than holding a single null entry.
            if (obj != null)
            {
                ResponseObjects = new List<Object>() { obj };
            }
            // The caller's list is stored by reference, so later changes to it show up in this
            // request. Null keeps the empty default list.
            if (newParameters != null)
            {
                Parameters = newParameters;
            }







        }


    }
}
