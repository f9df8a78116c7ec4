/*
 * Holds an adjustment reason's code and description and formats them as one fixed-width string,
 * which ToString also returns so lists show that text.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

using System.Security.Cryptography;
using LanvaTix.Models;

namespace LanvaTix.Models
{
    [Serializable]
    public class AdjustmentReason
    {
        private string _code;
        private string _description;


        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }



        /// <summary>
        /// Both constructors are private, so code outside this class can't create instances with
        /// new.
        /// </summary>
        private AdjustmentReason()
        {
        }

        private AdjustmentReason(string newCode, string newDescription)
        {
            Code = newCode;
            Description = newDescription;
        }

        public override string ToString()
        {
            return this.CodeAndDescription;
        }

        public string CodeAndDescription
        {
            get
            {
                // The code is padded to five characters and then a space is added, so code "AB"
                // with description "D" gives "AB    D". Longer codes are not cut, and a null Code
                // throws here.
                return this.Code.PadRight(5) + " " + _description;
            }
        }






    }
}
