namespace TalveRel
{
    public class Process_Security
    {
        /// <summary>
        /// Overwrites the characters of the card data in place. An interned string (a literal such
        /// as "0051", or the empty string) is shared by the whole program and is left as it is.
        /// </summary>
        public unsafe void erase_memory_string(string data)
        {
            if (data == null || (object)string.IsInterned(data) == data)
            {
                return;
            }
            fixed (char* p = data)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    p[i] = '\0';
                }
            }
        }
    }
}
