/*
 * Reads and edits the local IIS configuration through one Microsoft.Web.Administration
 * ServerManager. It lists sites, finds and creates virtual directories under a site's first
 * application, and reads or adds PHP FastCGI entries in applicationHost.config. Site lookups go
 * through GetSite, so an unknown id raises the same exception in each method that uses it.
 * ConfigureWeb chains the main setup: it creates or repoints the virtual directory and commits,
 * copies the site root's access rules onto the target folder, then writes a web.config from a
 * template under the install directory. FastCGI entries added by ConfigureFastCgi carry a PHPRC
 * variable, which the FastCGI property and GetFastCGIPHPRC later read back to recognise them, and
 * RestartIIS cycles the W3SVC service.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.Web.Administration;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO;
using System.Windows.Forms;
using System.Security;
using System.ServiceProcess;

namespace Lorronex.Vs.Php.Utils.IIS
{
    public class IIS7Manager
    {
        /// <summary>
        /// Single ServerManager shared by every method; edits made through it reach the server only
        /// when CommitChanges is called on it, which is why the editing methods commit right after
        /// changing it.
        /// </summary>
        private ServerManager manager;
        /// <summary>
        /// Root under which the web.config template is read; it is also what GetFastCGIPHPRC
        /// returns when nothing matches, and a PHPRC value starting with it is left out of the
        /// FastCGI listings.
        /// </summary>
        private string installDir;

        public IIS7Manager(string installDir)
        {
            this.installDir = installDir;
            this.manager = new ServerManager();
        }

        /// <summary>
        /// Returns false if the name is already a virtual path of the site or a folder of that name
        /// already exists under the root physical path; a slash or backslash in the name throws
        /// instead. Example: "blog" is refused if any application has "/blog" or if
        /// "&lt;root&gt;\blog" exists on disk.
        /// </summary>
        public bool IsVirtualDirAvailable(long siteId, string name)
        {
            // no / and \ allowed in name
            if (name.IndexOf('/') != -1)
                throw new Exception("Invalid virtual name, can not contain /");
            if (name.IndexOf('\\') != -1)
                throw new Exception("Invalid virtual name, can not contain \\");

            string virtualName = '/' + name;
            Site site = GetSite(siteId);
            // Starts empty and is filled from the "/" virtual directory; the folder check below
            // runs after each application's loop, using whatever root has been found so far.
            string rootPath = "";
            foreach (Microsoft.Web.Administration.Application app in site.Applications)
            {
                foreach (VirtualDirectory vd in app.VirtualDirectories)
                {
                    if (vd.Path == "/")
                        rootPath = Environment.ExpandEnvironmentVariables(vd.PhysicalPath);
                    else if (vd.Path == virtualName)
                    {
                        return false;
                    }
                }
                // Checks for a real folder with that name, so a name that is free in IIS is still
                // refused when the directory already exists on disk.
                DirectoryInfo di = new DirectoryInfo(
                    String.Format("{0}\\{1}", rootPath, name));
                if (di.Exists == true)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Snapshot of every site as (id, name) pairs; the ids are what the other methods take as
        /// siteId.
        /// </summary>
        public List<KeyValuePair<long, string>> Sites
        {
            get
            {
                List<KeyValuePair<long, string>> list
                    = new List<KeyValuePair<long, string>>();
                foreach (Site site in manager.Sites)
                {
                    list.Add(new KeyValuePair<long, string>(site.Id, site.Name));
                }
                return list;
            }
        }

        /// <summary>
        /// Matches name exactly and case-sensitively against the virtual paths of the site's first
        /// application, so the caller must include the leading slash (for example "/blog"); returns
        /// the physical path with environment variables expanded, or null when nothing matches.
        /// </summary>
        public string GetVirtualDirectoryPath(long siteId, string name)
        {
            Site site = GetSite(siteId);

            // get the root path
            foreach (VirtualDirectory vd in site.Applications[0].VirtualDirectories)
            {
                if (name == vd.Path)
                    return Environment.ExpandEnvironmentVariables(vd.PhysicalPath);
            }

            return null;
        }

        /// <summary>
        /// Lists the virtual directories of the site's first application whose expanded physical
        /// path equals path, ignoring case, as (virtual path, display name) pairs.
        /// </summary>
        public List<KeyValuePair<string, string>> GetVirtualDirectories(
            long siteId, string path)
        {
            List<KeyValuePair<string, string>> list
                = new List<KeyValuePair<string, string>>();

            // path can not end with \\ char
            if (path[path.Length - 1] == '\\')
                path = path.Substring(0, path.Length - 1);

            Site site = GetSite(siteId);

            // First check the default directory
            string vdPath = Environment.ExpandEnvironmentVariables(site.Applications[0].Path);

            // find then in the virtual directories
            foreach (VirtualDirectory vd in site.Applications[0].VirtualDirectories)
            {
                vdPath = Environment.ExpandEnvironmentVariables(vd.PhysicalPath);

                // Example: path "C:\Web" matching virtual directory "/blog" at "c:\web" adds
                // ("/blog", "blog"); the root adds ("/", "/") because stripping its slash would
                // leave an empty name.
                if (vdPath.ToLower() == path.ToLower())
                {
                    // check if this is the root..by default, IIS creates a "/"
                    if (vd.Path.Length == 1)
                        list.Add(new KeyValuePair<string, string>(vd.Path, vd.Path));
                    else
                        list.Add(new KeyValuePair<string, string>(vd.Path, vd.Path.Substring(1)));
                }
            }
            return list;
        }

        /// <summary>
        /// Lists PHP FastCGI applications from applicationHost.config whose PHPRC points outside
        /// installDir, as pairs of a key and the last folder name of PHPRC. Any configuration error
        /// is traced and the pairs collected so far are returned, possibly none.
        /// </summary>
        public List<KeyValuePair<string, string>> FastCGI
        {
            get
            {
                List<KeyValuePair<string, string>> list
                    = new List<KeyValuePair<string, string>>();

                try
                {
                    Configuration config =
                        this.manager.GetApplicationHostConfiguration();
                    ConfigurationSection fastCgiSection =
                        config.GetSection("system.webServer/fastCgi");

                    ConfigurationElementCollection fastConfigColl = fastCgiSection.GetCollection();

                    foreach (ConfigurationElement element in fastConfigColl)
                    {
                        // An entry is kept only when fullPath contains "php" in any letter case,
                        // for example "C:\PHP\php-cgi.exe".
                        ConfigurationAttribute attribute = element.Attributes["fullPath"];
                        if (attribute != null)
                        {
                            // only list php entries
                            if (attribute.Value.ToString().
                                IndexOf("php", StringComparison.InvariantCultureIgnoreCase) != -1)
                            {

                                // check the env variables to see if one of those
                                // variables has the very special "PHPRC" entry
                                // That can help us figure out what FastCGI configurations
                                // are present
                                ConfigurationElementCollection environmentVariables
                                    = element.GetCollection("environmentVariables");

                                foreach (ConfigurationElement variable in environmentVariables)
                                {
                                    ConfigurationAttribute attName = variable.Attributes["name"];
                                    if (attName != null)
                                    {
                                        if (attName.Value.ToString() == "PHPRC")
                                        {
                                            ConfigurationAttribute attValue = variable.Attributes["value"];
                                            if (attValue != null)
                                            {
                                                string str = attValue.Value.ToString();
                                                // Skips PHPRC values that begin with installDir,
                                                // judged by a culture-sensitive CompareTo on the
                                                // prefix; a value shorter than installDir cannot
                                                // carry the prefix, so it passes straight on.
                                                if (str.Length < installDir.Length ||
                                                    installDir.CompareTo(
                                                        str.Substring(0, installDir.Length)) != 0)
                                                {
                                                    // Takes the text after the last backslash as the
                                                    // display name; a value with no backslash or whose
                                                    // only one is at index 0 is skipped, and a trailing
                                                    // backslash leaves an empty name that is skipped
                                                    // too. Example: "D:\sites\shop" gives "shop".
                                                    int idx = str.LastIndexOf('\\');
                                                    if (idx > 0)
                                                    {
                                                        str = str.Substring(idx + 1);
                                                        if (str.Length > 0)
                                                        {
                                                            // The key is fullPath alone, or "fullPath|arguments"
                                                            // when an arguments attribute exists, e.g.
                                                            // "C:\php\php-cgi.exe|-c x", so entries sharing one
                                                            // executable get different keys.
                                                            string key;
                                                            ConfigurationAttribute args = element.Attributes["arguments"];
                                                            if (args == null)
                                                            {
                                                                key = attribute.Value.ToString();
                                                            }
                                                            else
                                                            {
                                                                key = string.Format("{0}|{1}",
                                                                    attribute.Value.ToString(),
                                                                    args.Value.ToString());
                                                            }
                                                            list.Add(new KeyValuePair<string, string>(
                                                                key, str));
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(
                        "IISManager.FastCGI - " + ex.Message);
                }

                return list;
            }
        }

        /// <summary>
        /// Returns the full PHPRC value of the first PHP FastCGI entry whose last PHPRC folder name
        /// equals fastCGIEntry, applying the same filters as the FastCGI property; if none matches
        /// or reading the configuration fails, installDir is returned. Example: "shop" with PHPRC
        /// "D:\sites\shop" returns "D:\sites\shop".
        /// </summary>
        public string GetFastCGIPHPRC(string fastCGIEntry)
        {
            // set to installdir. This means the entry is not valid.
            string fastCgiPath = installDir;

            try
            {
                Configuration config =
                    this.manager.GetApplicationHostConfiguration();
                ConfigurationSection fastCgiSection =
                    config.GetSection("system.webServer/fastCgi");

                ConfigurationElementCollection fastConfigColl = fastCgiSection.GetCollection();

                foreach (ConfigurationElement element in fastConfigColl)
                {
                    ConfigurationAttribute attribute = element.Attributes["fullPath"];
                    if (attribute != null)
                    {
                        // only list php entries
                        if (attribute.Value.ToString().
                            IndexOf("php", StringComparison.InvariantCultureIgnoreCase) != -1)
                        {

                            // check the env variables to see if one of those
                            // variables has the very special "PHPRC" entry
                            // That can help us figure out what FastCGI configurations
                            // are present
                            ConfigurationElementCollection environmentVariables
                                = element.GetCollection("environmentVariables");

                            foreach (ConfigurationElement variable in environmentVariables)
                            {
                                ConfigurationAttribute attName = variable.Attributes["name"];
                                if (attName != null)
                                {
                                    if (attName.Value.ToString() == "PHPRC")
                                    {
                                        ConfigurationAttribute attValue = variable.Attributes["value"];
                                        if (attValue != null)
                                        {
                                            string str = attValue.Value.ToString();

                                            if (str.Length < installDir.Length ||
                                                installDir.CompareTo(str.Substring(0, installDir.Length)) != 0)
                                            {
                                                int idx = str.LastIndexOf('\\');
                                                if (idx > 0)
                                                {
                                                    str = str.Substring(idx + 1);
                                                    if (str.Length > 0)
                                                    {
                                                        // Ordinal, case-sensitive comparison with the name
                                                        // the FastCGI property gives as each pair's value.
                                                        if (str == fastCGIEntry)
                                                        {
                                                            // found it!!
                                                            return attValue.Value.ToString();
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(
                    "IISManager.FastCGI - " + ex.Message);
            }

            return fastCgiPath;
        }

        public string GetRootUrl(long siteId, string vDirName)
        {
            Site site = GetSite(siteId);
            Microsoft.Web.Administration.Binding binding = site.Bindings[0];

            string port = "";
            if (binding.EndPoint.Port == 80)
            {
                if (binding.Protocol != "http")
                {
                    port = string.Format(":{0}", binding.EndPoint.Port);
                }
            }
            else if (binding.EndPoint.Port == 443)
            {
                if (binding.Protocol != "https")
                {
                    port = string.Format(":{0}", binding.EndPoint.Port);
                }
            }
            else
            {
                port = string.Format(":{0}", binding.EndPoint.Port);
            }

            string host;
            // A host header wins; when the binding listens on all addresses (IPAddress.Any) the
            // loopback address is used, otherwise the bound IP address.
            if (binding.Host.Length > 0)
                host = binding.Host;
            else
                if (IPAddress.Any.Equals(binding.EndPoint.Address))
                    host = "127.0.0.1";
                else
                    host = binding.EndPoint.Address.ToString();

            // The root gets a trailing slash; other names are appended after a single slash, so
            // vDirName is expected without a leading slash.
            if (vDirName == "/")
            {
                return string.Format("{0}://{1}{2}/",
                    binding.Protocol, host, port);
            }
            else
            {
                return string.Format("{0}://{1}{2}/{3}",
                    binding.Protocol, host, port, vDirName);
            }
        }

        /// <summary>
        /// The virtual directory is created and committed first so its physical path is known, then
        /// the root's access rules are copied onto that folder, then web.config is written into it.
        /// </summary>
        public void ConfigureWeb(long siteId, string name, string path, string fastCgiPath)
        {
            VirtualDirectory vdir = CreateVirtualDirectory(siteId, name, path);

            // get the permissions so IIS works
            ChangeDirectoryPermissions(siteId,
                new DirectoryInfo(Environment.ExpandEnvironmentVariables(vdir.PhysicalPath)));

            // create the web.config
            CreateWebConfig(vdir, name, fastCgiPath);
        }

        /// <summary>
        /// Create a virtual path, point to the destination dir. If this virtual
        /// path already exists, point it to the destination
        /// </summary>
        public VirtualDirectory CreateVirtualDirectory(long siteId, string name, string path)
        {
            // Only chooses between the "create" and "edit" wording of the rethrown error.
            bool isExisting = false;

            try
            {
                string vdirName;
                // The root name "/" is used as is; any other name gets a leading slash, so "blog"
                // becomes "/blog".
                if (name == "/")
                    vdirName = name;
                else
                    vdirName = '/' + name;

                if (path[path.Length - 1] == '\\')
                    path = path.Substring(0, path.Length - 1);

                // get the proper website
                Site site = GetSite(siteId);
                VirtualDirectory foundvd = null;
                bool save = false;
                foreach (VirtualDirectory vd in site.Applications[0].VirtualDirectories)
                {
                    string vdPath = Environment.ExpandEnvironmentVariables(vd.PhysicalPath);

                    // Both the virtual path and the physical path are compared ignoring case, and
                    // only the site's first application is searched.
                    if (vd.Path.ToLower() == vdirName.ToLower())
                    {
                        // Same virtual path and same folder: the existing entry is returned
                        // unchanged and nothing is committed.
                        if (vdPath.ToLower() == path.ToLower())
                        {
                            foundvd = vd;
                            break;
                        }
                        else
                        {
                            // modify this one since the path is different..
                            foundvd = vd;
                            foundvd.PhysicalPath = path;
                            save = true;
                            isExisting = true;
                            break;
                        }
                    }
                }

                // No virtual path of that name exists, so a new one is added to the first
                // application.
                if (foundvd == null)
                {
                    foundvd = site.Applications[0].VirtualDirectories.Add(
                        vdirName, path);
                    save = true;
                }

                // Commits only when an entry was added or repointed.
                if (save == true)
                    this.manager.CommitChanges();

                return foundvd;
            }
            catch (Exception ex)
            {
                // Every failure, including an unknown site id or an empty path, is rethrown as a
                // plain Exception carrying the original message.
                if (isExisting == false)
                    throw new Exception("Fail to create virtual directory. " + ex.Message);
                else
                    throw new Exception("Fail to edit virtual directory. " + ex.Message);
            }
        }

        /// <summary>
        /// Creates the web.config in the virtual directory, backing up an existing one
        /// </summary>
        /// <param name="vdir"></param>
        public void CreateWebConfig(VirtualDirectory vdir, string projectName,
            string fastCgiPath)
        {
            try
            {
                //
                // create the web.config, if it is there. Back it up
                //
                string physPath = Environment.ExpandEnvironmentVariables(
                    vdir.PhysicalPath);
                // Any existing web.config is first copied to web.config.old, overwriting an
                // earlier backup, and both branches then regenerate web.config from the template;
                // errors are rethrown with the message prefix "Fail to create virtual directory.".
                FileInfo fi = new FileInfo(physPath + "\\web.config");

                if (fi.Exists == true)
                {
                    fi.CopyTo(physPath + "\\web.config.old", true);
                    CreateWebConfig(
                        physPath + "\\web.config", projectName, fastCgiPath);
                }
                else
                {
                    CreateWebConfig(
                        physPath + "\\web.config", projectName, fastCgiPath);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Fail to create virtual directory. " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true when any FastCGI application's fullPath contains, as a case-sensitive
        /// substring, the directory returned by PackageHelper.GetInstallDir rather than the
        /// installDir field; configuration errors are traced and reported as false.
        /// </summary>
        public bool IsFastCgiConfigured()
        {
            try
            {
                // Check for fastCgi
                Configuration config =
                    this.manager.GetApplicationHostConfiguration();
                ConfigurationSection fastCgiSection =
                    config.GetSection("system.webServer/fastCgi");

                ConfigurationElementCollection fastConfigColl = fastCgiSection.GetCollection();

                foreach (ConfigurationElement element in fastConfigColl)
                {
                    // Narrow down to those fastCgi configuration that contains
                    // "our" installation directory, assuming the user has
                    // configured the web.config accordingly to what we generate
                    object fullPath = element.GetAttributeValue("fullPath");
                    if (fullPath != null)
                    {
                        string path = fullPath.ToString();
                        string installDir = PackageHelper.GetInstallDir();
                        if (path.Contains(installDir))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("IIS7Manager::IsFastCgiConfigured error: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Each call appends a new FastCGI application element and commits it to
        /// applicationHost.config; nothing here looks for an existing entry with the same fullPath.
        /// </summary>
        public void ConfigureFastCgi(string fastCgiPath, string arguments, string projectPath)
        {
            // Check for fastCgi
            Configuration config =
                this.manager.GetApplicationHostConfiguration();
            ConfigurationSection fastCgiSection =
                config.GetSection("system.webServer/fastCgi");

            ConfigurationElementCollection fastConfigColl = fastCgiSection.GetCollection();

            // Add the application
            ConfigurationElement fastCGIapp =
                                fastConfigColl.CreateElement("application");

            fastCGIapp["fullPath"] = fastCgiPath;
            fastCGIapp["arguments"] = arguments;
            // Allows up to 4 PHP processes, each recycled after 10000 requests, closed after 300 s
            // idle, with 30 s activity and 90 s request timeouts, talking over named pipes.
            fastCGIapp["maxInstances"] = 4;
            fastCGIapp["idleTimeout"] = 300;
            fastCGIapp["activityTimeout"] = 30;
            fastCGIapp["requestTimeout"] = 90;
            fastCGIapp["instanceMaxRequests"] = 10000;
            fastCGIapp["protocol"] = "NamedPipe";
            fastCGIapp["flushNamedPipe"] = false;

            // Add environment variables
            ConfigurationElementCollection environmentVariables =
                fastCGIapp.GetCollection("environmentVariables");

            // add the max request..then add our malarky
            ConfigurationElement environmentVariable =
                environmentVariables.CreateElement("environmentVariable");
            // Set to the same 10000 as instanceMaxRequests above, so PHP and IIS count requests
            // per process to the same limit.
            environmentVariable["name"] = "PHP_FCGI_MAX_REQUESTS";
            environmentVariable["value"] = "10000";
            environmentVariables.Add(environmentVariable);

            environmentVariable = environmentVariables.CreateElement("environmentVariable");
            // PHPRC is what the FastCGI property and GetFastCGIPHPRC look for; its last folder
            // name becomes the entry's display name.
            environmentVariable["name"] = "PHPRC";
            environmentVariable["value"] = projectPath;
            environmentVariables.Add(environmentVariable);

            fastConfigColl.Add(fastCGIapp);

            manager.CommitChanges();
        }

        /// <summary>
        /// Restarts the W3SVC service only when it is running, so a stopped service stays stopped.
        /// WaitForStatus blocks with no timeout until the stop completes, and Start returns without
        /// waiting for the service to come up.
        /// </summary>
        public void RestartIIS()
        {
            ServiceController sc = new ServiceController("W3SVC");
            if (sc != null)
            {
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped);
                    sc.Start();
                }
            }
        }

        /// <summary>
        /// Requires both that the handlers section may be overridden below applicationHost.config
        /// (overrideModeDefault "Allow"), which lets a web.config declare handlers, and that
        /// IsFastCgiConfigured finds a matching entry.
        /// </summary>
        public bool IsIISConfigured()
        {
            Configuration config =
                    this.manager.GetApplicationHostConfiguration();

            // Check for handlers
            if (config.RootSectionGroup.SectionGroups["system.webServer"].
                    Sections["handlers"].OverrideModeDefault != "Allow")
            {
                return false;
            }

            // Check for fastCgi
            if (IsFastCgiConfigured() == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets overrideModeDefault of the handlers section to "Allow" server-wide and commits;
        /// this is the same value IsIISConfigured checks.
        /// </summary>
        public void OverrideHandler()
        {
            Configuration config =
                    this.manager.GetApplicationHostConfiguration();

            // Check for handlers
            config.RootSectionGroup.SectionGroups["system.webServer"].
                            Sections["handlers"].OverrideModeDefault = "Allow";
            this.manager.CommitChanges();
        }

        /// <summary>
        /// Linear search over all sites; throws a plain Exception for an unknown id, which the
        /// public callers let propagate or rewrap.
        /// </summary>
        protected Site GetSite(long siteId)
        {
            foreach (Site site in manager.Sites)
            {
                if (siteId == site.Id)
                {
                    return site;
                }
            }

            throw new Exception("Invalid site id");
        }

        /// <summary>
        /// Reads the template from "&lt;installDir&gt;\PHP 5.3\web.config", replaces every
        /// $$PROJECTNAME$$ and $$FASTCGI$$ occurrence, and writes the result to fileName, creating
        /// or overwriting it.
        /// </summary>
        protected void CreateWebConfig(string fileName,
            string projectname, string fastCgiPath)
        {
            // get the html template
            StreamReader sr = new StreamReader(
                installDir + "\\PHP 5.3\\web.config");
            string html = sr.ReadToEnd();
            sr.Close();

            // insert the project name
            html = html.Replace("$$PROJECTNAME$$", projectname);
            html = html.Replace("$$FASTCGI$$", fastCgiPath);

            // write the file out
            FileInfo fi = new FileInfo(fileName);
            StreamWriter sw = fi.CreateText();
            sw.Write(html);
            sw.Close();
        }

        /// <summary>
        /// Copies every explicit and inherited access rule, keyed by SecurityIdentifier, from the
        /// physical folder of the first virtual directory of the site's first application onto
        /// destDir. The rules are added to destDir's existing ones rather than replacing them, and
        /// nothing happens when destDir is that same folder, compared ignoring case.
        /// </summary>
        public void ChangeDirectoryPermissions(long siteId, DirectoryInfo destDir)
        {
            // if the path is the same, then, ignore
            Site site = GetSite(siteId);
            string path = Environment.ExpandEnvironmentVariables(
                site.Applications[0].VirtualDirectories[0].PhysicalPath);
            if (path.ToLower() == destDir.FullName.ToLower())
                return;

            // get the parent security
            DirectoryInfo di = new DirectoryInfo(path);
            DirectorySecurity sec = di.GetAccessControl();

            // set security
            DirectorySecurity destSecurity = destDir.GetAccessControl();
            foreach (FileSystemAccessRule fsar in sec.GetAccessRules(true, true, typeof(SecurityIdentifier)))
            {
                destSecurity.AddAccessRule(fsar);
            }

            // write the new security info
            destDir.SetAccessControl(destSecurity);
        }
    }
}
