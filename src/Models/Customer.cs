/*
 * Holds a customer record's fields with empty-string and false defaults, and builds two
 * comma-joined display labels from the name and number. Three tax-exemption flags are packed into
 * one semicolon-separated string. TaxEx1, TaxEx2 and TaxEx3 each read and rewrite one position of
 * that string.
 */
using System;
using System.Linq;
using Xamarin.Forms;

using System.Security.Cryptography;


using LanvaTix.Models;

namespace LanvaTix.Models
{
    class Customer
    {
        private Guid _customerid = Guid.NewGuid();
        private string _cguid = "";
        private bool _companyfl = false;
        private string _custid = "";
        private string _colastnm = "";
        private string _firstnm = "";
        private string _termscd = "";
        /// <summary>
        /// The default has all three tax flags off; positions 0, 1 and 2 map to TaxEx1, TaxEx2 and
        /// TaxEx3.
        /// </summary>
        private string _taxExFl = "0;0;0";
        private string _taxExInfo = "";
        private bool _poreqfl = false;
        private string _servchgcd = "";
        private bool _nopromofl = false;
        private string _wordindex = "";
        private string _coguid = "";
        private string _statusty = "";
        private string _custty = "";
        private bool _prtowingfl = false;
        private bool _invwithstmtfl = false;
        private int _invperpage = 0;
        private string _phonestrp = "";
        private string _custpo = "";



        public string NameNumber
        {
            get
            {
                // Parts after the company or last name get a ", " prefix only when non-empty.
                // CompanyLastName "Co", FirstName "F" and CustomerNumber "7" give "Co, F, 7", and
                // an empty first name gives "Co, 7". These Length reads throw if any of the three
                // was set to null.
                string firstName = FirstName.Length > 0 ? ", " + FirstName : "";
                string custNumber = CustomerNumber.Length > 0 ? ", " + CustomerNumber : "";
                return CompanyLastName + firstName + custNumber;
            }
        }

        public string NumberName
        {
            get
            {
                string firstName = FirstName.Length > 0 ? ", " + FirstName : "";
                string custNumber = CustomerNumber.Length > 0 ? ", " + CustomerNumber : "";
                string companyName = CompanyLastName.Length > 0 ? ", " + CompanyLastName : "";
                // Every non-empty part, the first one included, gets a ", " prefix, so the same
                // values give ", 7, Co, F" and the label starts with a comma whenever any part is
                // set.
                return custNumber + companyName + firstName;
            }
        }

        public string CguidString
        {
            get { return _cguid; }
            set { _cguid = value; }
        }

        public string CustomerNumber
        {
            get { return _custid; }
            set { _custid = value; }
        }

        public bool Companyfl
        {
            get { return _companyfl; }
            set { _companyfl = value; }
        }

        public string CompanyLastName
        {
            get { return _colastnm; }
            set { _colastnm = value; }
        }

        public string FirstName
        {
            get { return _firstnm; }
            set { _firstnm = value; }
        }

        public string Termscd
        {
            get { return _termscd; }
            set { _termscd = value; }
        }

        public string TaxExFl
        {
            get
            {
                // A null or empty stored value reads back as "0;0;0", and the getter also writes
                // that default into the field. The flag properties need at least three
                // ';'-separated parts; a value such as "1" is returned as is, and reading a
                // missing position throws IndexOutOfRangeException.
                if (_taxExFl == null) { _taxExFl = ""; }
                if (_taxExFl.Length == 0) { _taxExFl = "0;0;0"; }
                return _taxExFl;
            }
            set { _taxExFl = value; }
        }

        public bool TaxEx1
        {
            get
            {

                var info = TaxExFl.Split(';');
                // Only the exact text "1" counts as exempt; "0", "Y" or " 1" all read false.
                if ((info[0] ?? "") == "1") { return true; } else { return false; }

            }
            set
            {
                // Reads through TaxExFl, so a null or empty field starts from "0;0;0". Setting
                // true on "0;0;1" gives "1;0;1", and any parts after the third are dropped when
                // the string is rebuilt.
                var info = TaxExFl.Split(';').OfType<string>().ToList();


                if (value) { info[0] = "1"; } else { info[0] = "0"; }
                _taxExFl = info[0] + ";" + info[1] + ";" + info[2];
            }
        }

        public bool TaxEx2
        {
            get
            {

                var info = TaxExFl.Split(';');
                // Same rule as TaxEx1, reading position 1.
                if ((info[1] ?? "") == "1") { return true; } else { return false; }

            }
            set
            {
                var info = TaxExFl.Split(';').OfType<string>().ToList();


                // Only position 1 changes: setting false on "1;1;0" gives "1;0;0".
                if (value) { info[1] = "1"; } else { info[1] = "0"; }
                _taxExFl = info[0] + ";" + info[1] + ";" + info[2];
            }
        }

        public bool TaxEx3
        {
            get
            {

                var info = TaxExFl.Split(';');
                if ((info[2] ?? "") == "1") { return true; } else { return false; }

            }
            set
            {
                var info = TaxExFl.Split(';').OfType<string>().ToList();


                // Only position 2 changes, and the rebuild keeps exactly three parts.
                if (value) { info[2] = "1"; } else { info[2] = "0"; }
                _taxExFl = info[0] + ";" + info[1] + ";" + info[2];
            }
        }

        public bool PORequired
        {
            get { return _poreqfl; }
            set { _poreqfl = value; }
        }

        public string ServiceChargeCode
        {
            get { return _servchgcd; }
            set { _servchgcd = value; }
        }

        public bool NoPromos
        {
            get { return _nopromofl; }
            set { _nopromofl = value; }
        }

        public string Wordindex
        {
            get { return _wordindex; }
            set { _wordindex = value; }
        }

        public string Coguid
        {
            get { return _coguid; }
            set { _coguid = value; }
        }

        public string Statusty
        {
            get { return _statusty; }
            set { _statusty = value; }
        }

        public string Custty
        {
            get { return _custty; }
            set { _custty = value; }
        }

        public bool Prtowingfl
        {
            get { return _prtowingfl; }
            set { _prtowingfl = value; }
        }

        public bool PrintInvoicesWithStatement
        {
            get { return _invwithstmtfl; }
            set { _invwithstmtfl = value; }
        }

        public int InvoicesPerPage
        {
            get { return _invperpage; }
            set { _invperpage = value; }
        }

        public string Phonestrp
        {
            get { return _phonestrp; }
            set { _phonestrp = value; }
        }

        public string BlanketPONumber
        {
            get { return _custpo; }
            set { _custpo = value; }
        }
    }
}
