/*
 * Reports whether the license is Cyphered and gives the path of the license file.
 */
namespace Robotic.License
{
    public interface ILicenseHandle
    {
        bool Cyphered();
        string LicenseFilePath();
    }
}
