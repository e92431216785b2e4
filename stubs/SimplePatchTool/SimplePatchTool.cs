// Stand-in for the SimplePatchTool library (not served here): checks VersionInfo against the running version; no patch is downloaded or applied.
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading.Tasks;
using System.Xml;
using SimplePatchToolCore;
using TMPro;
using UnityEngine;

namespace SimplePatchToolCore
{
    public enum PatchResult { Failed, UpdateAvailable, OperationCompleted_AlreadyUpToDate }

    public enum PatchOperation { UpdateCheck, SelfPatching }

    public delegate bool XMLVerifier(ref string xml);

    public class SimplePatchTool
    {
        private readonly string versionInfoURL;
        private XMLVerifier versionInfoVerifier, patchInfoVerifier;
        private Task task;

        /// <summary>
        /// rootPath is ignored in this stub; in SimplePatchTool it is the folder whose files are
        /// checked and patched.
        /// </summary>
        public SimplePatchTool(string rootPath, string versionInfoURL)
        {
            this.versionInfoURL = versionInfoURL;
        }

        public bool IsRunning => task != null && !task.IsCompleted;
        public PatchResult Result { get; private set; }
        public PatchOperation Operation { get; private set; }
        public string FailDetails { get; private set; }
        public string NewVersion { get; private set; }

        public SimplePatchTool UseVersionInfoVerifier(XMLVerifier verifier)
        {
            versionInfoVerifier = verifier;
            return this;
        }

        /// <summary>
        /// The verifier is stored but never called here, since no patch info is read; the library
        /// runs it on the patch info it downloads.
        /// </summary>
        public SimplePatchTool UsePatchInfoVerifier(XMLVerifier verifier)
        {
            patchInfoVerifier = verifier;
            return this;
        }

        // Only the version is compared, whatever checkVersionOnly says.
        public bool CheckForUpdates(bool checkVersionOnly = true)
        {
            if (IsRunning)
                return false;
            Operation = PatchOperation.UpdateCheck;
            task = Task.Run(async () =>
            {
                try
                {
                    string xml = versionInfoURL.StartsWith("http") ? await new HttpClient().GetStringAsync(versionInfoURL) : File.ReadAllText(versionInfoURL);
                    if (versionInfoVerifier != null && !versionInfoVerifier(ref xml))
                        throw new Exception("VersionInfo could not be verified");
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xml);
                    NewVersion = doc.GetElementsByTagName("Version")[0].InnerText.Trim();
                    Result = Full(new Version(NewVersion)) > Full(typeof(SimplePatchTool).Assembly.GetName().Version) ? PatchResult.UpdateAvailable : PatchResult.OperationCompleted_AlreadyUpToDate;
                }
                catch (Exception e)
                {
                    Result = PatchResult.Failed;
                    FailDetails = e.Message;
                }
            });
            return true;
        }

        // Plain: nothing is downloaded.
        public bool Run(bool selfPatching)
        {
            if (IsRunning)
                return false;
            Operation = PatchOperation.SelfPatching;
            return true;
        }

        private static Version Full(Version v) => new Version(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
    }

    public static class PatchUtils
    {
        public static string GetCurrentExecutablePath() => Environment.ProcessPath;
    }
}

namespace SimplePatchToolSecurity
{
    public static class XMLSigner
    {
        public static bool VerifyXMLContents(string xml, string rsaXmlKey)
        {
            XmlDocument doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            XmlNodeList signatures = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (signatures.Count == 0)
                return false;
            SignedXml signed = new SignedXml(doc);
            signed.LoadXml((XmlElement)signatures[0]);
            using RSA rsa = RSA.Create();
            rsa.FromXmlString(rsaXmlKey);
            return signed.CheckSignature(rsa);
        }
    }
}

namespace SimplePatchToolUnity
{
    public static class SPTUtils
    {
        public static SimplePatchTool CreatePatcher(string rootPath, string versionInfoURL) => new SimplePatchTool(rootPath, versionInfoURL);
    }

    public class PatcherUI : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI status;

        public void Initialize(SimplePatchTool patcher, string selfPatcherExecutable)
        {
            status.text = "Updating to version " + patcher.NewVersion + "...";
        }
    }
}
