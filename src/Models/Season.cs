/*
 * Holds a season code and name and shows them as one string: the code padded to five characters, a
 * space, then the name. A null Code throws when formatting.
 */
namespace LanvaTix.Models
{
    public class Season
    {
        private string _code;
        private string _name;


        public string Code
        {
            get { return _code; }
            set { _code = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }


        public override string ToString()
        {
            return this.CodeAndName;
        }

        public string CodeAndName
        {
            get
            {
                return this.Code.PadRight(5) + " " + _name;
            }
        }





    }
}
