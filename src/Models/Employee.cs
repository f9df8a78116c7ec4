/*
 * Holds an employee record stored in SQLite, with defaults of empty strings, zeros, false and
 * DateTime.MinValue. Derived properties turn the stored data into a readable password, a per-menu
 * access code and a sign-on status label. Menu access pairs two comma-separated lists by position:
 * InvMlist holds sequence numbers and InvAlist holds the value for each. The Allow properties look
 * up fixed sequences through MenuAccess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using System.Security.Cryptography;
using LanvaTix.Models;


namespace LanvaTix.Models
{
    [Serializable]
    public class Employee
    {
        /// <summary>
        /// A new Guid per instance until a loaded value overwrites it through EmployeeId.
        /// </summary>
        private Guid _employeeid = Guid.NewGuid();
        private string _employeeIdString = "";
        private string _name = "";
        private DateTime _lastLogDate = DateTime.MinValue;
        private int _lastLogTime = 0;
        private bool _skufirstfl = false;
        private bool _tendfirstfl = false;
        private string _pOSMlist = "";
        private string _pOSAlist = "";
        private bool _superfl = false;
        private bool _systemfl = false;
        private string _passwd = "";
        private string _passwd2 = "";
        private string _defsaletype = "";
        private int _defcustlu = 0;
        private int _defitemlu = 0;
        private string _address = "";
        private string _city = "";
        private string _prov = "";
        private string _postCd = "";
        private string _phone = "";
        private string _sIN = "";
        private string _conMlist = "";
        private string _conAlist = "";
        private string _invMlist = "";
        private string _invAlist = "";
        private string _profileid = "";
        private bool _barcdmntfl = false;
        private bool _chngboxfl = false;
        private string _toolMlist = "";
        private string _toolAlist = "";
        private int _cdiid = 0;

        /// <summary>
        /// SignedOn and AsAdmin are set by callers; within this class only Label reads them.
        /// </summary>
        private bool _signedOn = false;
        private bool _asAdmin = false;


        public Employee()
        {
        }

        /// <summary>
        /// The SQLite key is stored in a column named "_id" and is auto-incremented, separately
        /// from the Guid EmployeeId.
        /// </summary>
        [SQLite.PrimaryKey(), SQLite.AutoIncrement(), SQLite.Column("_id")]
        public int EmployeeSQLId { get; set; }


        public Guid EmployeeId
        {
            get { return _employeeid; }
            set { _employeeid = value; }
        }

        public String EmployeeIdString
        {
            get { return _employeeIdString; }
            set { _employeeIdString = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DateTime LastLogDate
        {
            get { return _lastLogDate; }
            set { _lastLogDate = value; }
        }

        public int LastLogTime
        {
            get { return _lastLogTime; }
            set { _lastLogTime = value; }
        }

        public bool Skufirstfl
        {
            get { return _skufirstfl; }
            set { _skufirstfl = value; }
        }

        public bool Tendfirstfl
        {
            get { return _tendfirstfl; }
            set { _tendfirstfl = value; }
        }

        public string POSMlist
        {
            get { return _pOSMlist; }
            set { _pOSMlist = value; }
        }

        public string POSAlist
        {
            get { return _pOSAlist; }
            set { _pOSAlist = value; }
        }

        public bool Superfl
        {
            get { return _superfl; }
            set { _superfl = value; }
        }

        public bool Systemfl
        {
            get { return _systemfl; }
            set { _systemfl = value; }
        }

        public string Passwd
        {
            get { return _passwd; }
            set { _passwd = value; }
        }

        public String Passwd2
        {
            get { return _passwd2; }
            set { _passwd2 = value; }
        }

        /// <summary>
        /// Read-only and derived from Passwd2 on every read; Passwd plays no part in it.
        /// </summary>
        public string Password
        {
            get
            {
                // A pair that is not valid hex makes Convert.ToInt32 throw, and the catch returns
                // "" instead of a partial result.
                try
                {
                    // A null value, or one shorter than two characters, gives "".
                    if (_passwd2 != null && _passwd2.Length > 1)
                    {
                        string psw = "";
                        int key = 15;
                        // Walks Passwd2 two hex digits at a time; the length check below skips a
                        // trailing odd character.
                        for (int i = 0; i <= _passwd2.Length - 1; i += 2)
                        {
                            if (_passwd2.Length >= i + 2)
                            {
                                string ascii2 = _passwd2.Substring(i, 2);
                                int fromBase = 16;
                                // Each pair is read as a hex byte and reduced by the key: "5051"
                                // gives 0x50 − 15 = 65 'A', then 0x51 − 14 = 67 'C', so the result
                                // is "AC".
                                int ascii3 = Convert.ToInt32(ascii2, fromBase) - key;
                                psw += ((char)ascii3).ToString();
                            }
                            key--;
                            // The key runs 15, 14, ..., 1 and starts again at 15 for the sixteenth
                            // pair.
                            if (key == 0) { key = 15; }
                        }

                        return psw;
                    }

                }
                catch (Exception) { return ""; }

                return "";
            }
        }

        public string Defsaletype
        {
            get { return _defsaletype; }
            set { _defsaletype = value; }
        }

        public int Defcustlu
        {
            get { return _defcustlu; }
            set { _defcustlu = value; }
        }

        public int Defitemlu
        {
            get { return _defitemlu; }
            set { _defitemlu = value; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        public string Prov
        {
            get { return _prov; }
            set { _prov = value; }
        }

        public string PostCd
        {
            get { return _postCd; }
            set { _postCd = value; }
        }

        public string Phone
        {
            get { return _phone; }
            set { _phone = value; }
        }

        public string SIN
        {
            get { return _sIN; }
            set { _sIN = value; }
        }

        public string ConMlist
        {
            get { return _conMlist; }
            set { _conMlist = value; }
        }

        public string ConAlist
        {
            get { return _conAlist; }
            set { _conAlist = value; }
        }



        public string AllowCountInventory
        {
            get
            {
                // Looks up sequence 50000; the other three Allow properties use 100000, 150000 and
                // 200000 the same way.
                return MenuAccess(50000);
            }
        }

        public string AllowOrderInventory
        {
            get
            {
                return MenuAccess(100000);
            }
        }

        public string AllowReceiveInventory
        {
            get
            {
                return MenuAccess(150000);
            }
        }

        public string AllowMaintainInventory
        {
            get
            {
                return MenuAccess(200000);
            }
        }

        /// <summary>
        /// Finds the sequence's position in InvM and returns the InvA entry at that position.
        /// InvMlist "50000,100000" with InvAlist "Y,R" gives "Y" for 50000, "R" for 100000 and "N"
        /// for 150000.
        /// </summary>
        public string MenuAccess(int sequence)
        {

            try
            {
                // List.IndexOf matches whole items exactly, so an entry " 50000" with a leading
                // space does not match and gives "N".
                int i = this.InvM.IndexOf(sequence.ToString());
                if (i >= 0)
                {
                    // When InvA is shorter than InvM, positions past its end give "N".
                    if (i < this.InvA.Count)
                    {
                        return this.InvA[i];
                    }
                }
                return "N";
            }
            catch (Exception)
            {
                // Reached when InvMlist or InvAlist is null, since Split on null throws.
                return "N";
            }
        }

        public List<string> InvM
        {
            get
            {
                // Builds a new list on every read; an empty InvMlist gives one empty item, not an
                // empty list.
                return this.InvMlist.Split(',').ToList();
            }
        }

        public List<string> InvA
        {
            get
            {
                return this.InvAlist.Split(',').ToList();
            }
        }

        public string InvMlist
        {
            get { return _invMlist; }
            set { _invMlist = value; }
        }

        public string InvAlist
        {
            get { return _invAlist; }
            set { _invAlist = value; }
        }


        public bool Barcdmntfl
        {
            get { return _barcdmntfl; }
            set { _barcdmntfl = value; }
        }

        public string Profileid
        {
            get { return _profileid; }
            set { _profileid = value; }
        }


        public bool Chngboxfl
        {
            get { return _chngboxfl; }
            set { _chngboxfl = value; }
        }

        public string ToolMlist
        {
            get { return _toolMlist; }
            set { _toolMlist = value; }
        }
        public string ToolAlist
        {
            get { return _toolAlist; }
            set { _toolAlist = value; }
        }

        public int Cdiid
        {
            get { return _cdiid; }
            set { _cdiid = value; }
        }

        public bool SignedOn
        {
            get { return _signedOn; }
            set { _signedOn = value; }
        }

        public bool AsAdmin
        {
            get { return _asAdmin; }
            set { _asAdmin = value; }
        }



        public override string ToString()
        {
            // Lists that bind employees show only the name.
            return Name;
        }

        public string Label
        {
            get
            {
                // The trailing space plus " on" or " off" produces two spaces, so a signed-on
                // admin reads "Name signed  on as admin".
                string r = Name + " signed ";
                if (this.SignedOn)
                {
                    r += " on";
                }
                else
                {
                    r += " off";
                }

                if (this.AsAdmin)
                {
                    r += " as admin";
                }

                return r;
            }

        }


    }
}
