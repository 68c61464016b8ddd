using UnityEngine;

/// <summary>
/// The InstallAssets scene's script. A file at skippedDownloadPath records that the player skipped the
/// download of the high-resolution assets.
/// </summary>
public class InstallAssets : MonoBehaviour
{
	public static string skippedDownloadPath
	{
		get { return Paths.Combine(Paths.DocumentsPath, "skipped_download"); }
	}
}
