using System;

namespace LanvaTix.Models
{
    /// <summary>
    /// A class that holds the key for an instance of the physical
    /// count model class.
    /// </summary>
    class Group
    {
        public string GroupGUid;
        public DateTime CreateDate;
        public DateTime LastModDate;
        public string GroupName;
        public string CountId;
        public string Comments;
    }
}
