/*
 * Holds one entry with a private identifier, a two-slot text array and flags for locking,
 * translator visibility, translated status and change.
 */
namespace PRIRONOR
{
    public class MTTranslateItem
    {
        private string ID;

        public string[] Translation;

        /// <summary>
        /// Because of new, this hides Object.ToString rather than overriding it, so a call through
        /// an object reference gets the base result; it returns null until slot 0 is set.
        /// </summary>
        public new string ToString()
        {
            return Translation[0];
        }

        public bool Locked = false;
        public bool ShowToTranslator = true;
        public bool MarkAsTranslated = false;
        public bool Changed = false;

        public MTTranslateItem()
        {
            ID = null;
            Translation = new string[2];
        }

        public MTTranslateItem(string _ID) : this()
        {
            ID = _ID;
        }
    }
}
