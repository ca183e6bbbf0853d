/*
 * Holds a plain and a masked text; ToString returns only Masked, which is null if unset.
 */
namespace GalvoTro.Icons.InstrumentGenericIcons
{
    public class SensitiveString 
    {
        public string Plain { get; set; }

        public string Masked { get; set; }

        public override string ToString()
        {
            return this.Masked;
        }
    }
}
