namespace TalveRel
{
    public class Common_Function
    {
        /// <summary>
        /// The return code as 4 characters: 0 gives "0000", 8888 "8888", -2 "-002".
        /// </summary>
        public string LeftZero_return(int rc)
        {
            return rc < 0 ? "-" + (-rc).ToString("D3") : rc.ToString("D4");
        }
    }
}
