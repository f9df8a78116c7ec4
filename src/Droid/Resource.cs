/*
 * Color resource ids get their values updated once, before the class is first used.
 */
namespace LanvaTix.Droid
{
    public partial class Resource
    {
        public partial class Color
        {

            static Color()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            /// <summary>
            /// The private constructor stops code outside the class from creating instances.
            /// </summary>
            private Color()
            {
            }
        }
    }
}
