namespace TalveRel.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("TalveRel.Properties.Resources", typeof(Resources).Assembly);

        internal static Bitmap Logo => (Bitmap)resourceMan.GetObject("Logo");
    }
}
