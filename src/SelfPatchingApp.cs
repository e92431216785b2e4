///<summary>This script checks for updates using the patcher in main scene</summary>

using UnityEngine;
using SimplePatchToolSecurity;
using SimplePatchToolCore;
using SimplePatchToolUnity;

using System.IO;
using System.Collections;

[HelpURL("https://github.com/yasirkula/UnitySimplePatchTool")]
public class SelfPatchingApp : MonoBehaviour
{
    [Header("Patcher Parameters")]
    [SerializeField]
    private string versionInfoURL;

    [Header("XML Verifier Keys (Optional)")]
    [SerializeField, TextArea, Tooltip("Public RSA key that will be used to verify downloaded VersionInfo'es")]
    private string versionInfoRSA;
    [SerializeField, TextArea, Tooltip("Public RSA key that will be used to verify downloaded PatchInfo'es")]
    private string patchInfoRSA;

    [SerializeField, Tooltip("While checking for updates:\ntrue: only version number is checked (faster)\nfalse: hashes and sizes of the files are checked (verifies file integrity)")]
    private bool checkVersionOnly = true;

    [Header("Other Variables")]
    [SerializeField, Tooltip("Name of the self patcher executable")]
    private string selfPatcherExecutable = "SelfPatcher";
    [SerializeField]
    private PatcherUI patcherUiPrefab;

    [Header("Internal Variables")]
    [SerializeField]
    private GameObject updatePanel;

    private SimplePatchTool patcher;

    /// <summary>
    /// Static, so across scene loads only the first instance initializes the patcher and later ones
    /// remove themselves.
    /// </summary>
    private static bool executed;

    void Awake()
    {
        if (executed)
        {
            // Destroys just this component, not its GameObject.
            Destroy(this);
            return;
        }

        executed = true;

        updatePanel.SetActive(false);

        InitializePatcher();

        updatePanel.SetActive(true);

        // Keeps the patcher and its coroutine alive across scene changes.
        DontDestroyOnLoad(this.gameObject);
    }

    private void InitializePatcher()
    {
        // Builds a path from the executable name into a macOS app bundle. With the default name
        // this gives ../../../SPPatcher/SelfPatcher.app/Contents/MacOS/SelfPatcher.
        selfPatcherExecutable = "../../../SPPatcher/"+ selfPatcherExecutable + ".app/Contents/MacOS/" + selfPatcherExecutable;


        patcher = SPTUtils.CreatePatcher(Path.GetFullPath(Path.GetDirectoryName(PatchUtils.GetCurrentExecutablePath()+"../../../../")), versionInfoURL);
        // Signature checks are attached only when a key is set; with an empty key the downloaded
        // info is not verified.
        if (!string.IsNullOrEmpty(versionInfoRSA))
            patcher.UseVersionInfoVerifier(new XMLVerifier(_VerifyVersionInfo));
        if (!string.IsNullOrEmpty(patchInfoRSA))
            patcher.UsePatchInfoVerifier(new XMLVerifier(_VerifyPatchInfo));

        // CheckForUpdates only starts the check; the coroutine waits for its result.
        if (patcher.CheckForUpdates(checkVersionOnly))
            StartCoroutine(CheckForUpdatesCoroutine());
        else
            Debug.Log("Something went wrong");

        // Local functions capture the key fields, so the verifiers read the keys as they are when
        // the check runs.
        bool _VerifyVersionInfo(ref string xml)
        {
            return XMLSigner.VerifyXMLContents(xml, versionInfoRSA);
        }

        bool _VerifyPatchInfo(ref string xml)
        {
            return XMLSigner.VerifyXMLContents(xml, patchInfoRSA);
        }
    }

    IEnumerator CheckForUpdatesCoroutine()
    {
        // Polls once per frame until the patcher reports it has finished.
        while (patcher.IsRunning)
            yield return null;

        if (patcher.Result == PatchResult.UpdateAvailable)
            UpdateApp();
        else if (patcher.Result == PatchResult.OperationCompleted_AlreadyUpToDate)
        {
            // When no update is needed, the loading overlay is cleared and this component removes
            // itself.
            OverlayManager.Instance.loading.ClearContent();
            Destroy(this);
        }
        else
        {
            OverlayManager.Instance.loading.ClearContent();
            Debug.LogError("ERROR: " + patcher.FailDetails);
            Destroy(this);
        }
    }

    void UpdateApp()
    {
        // Runs only when the patcher is idle and its last operation was an update check that found
        // an update.
        if (patcher != null && !patcher.IsRunning && patcher.Operation == PatchOperation.UpdateCheck && patcher.Result == PatchResult.UpdateAvailable)
        {
            if (patcher.Run(true))
            {
                PatcherUI ui = Instantiate(patcherUiPrefab, updatePanel.transform);
                ui.Initialize(patcher, selfPatcherExecutable);

                // The patcher UI is shown inside the loading overlay while the update runs.
                OverlayManager.Instance.loading.SetContent(ui.transform);
            }
            else
                Debug.LogError("Something went wrong");
        }
    }
}
