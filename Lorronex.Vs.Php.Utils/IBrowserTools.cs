/*
 * Contract, tagged with a fixed GUID for COM interop, that reports the default browser and locates
 * Firefox and Internet Explorer executables.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorronex.Vs.Php.Utils
{
    [Guid("FA5B6B00-FB69-4a88-BB4F-59D3225F6AEA")]
    public interface IBrowserTools
    {
        string GetDefaultBrowser();
        bool IsFirefoxInstalled();

        string GetFirefoxExe();
        string GetInternetExplorerExe();
    }
}
