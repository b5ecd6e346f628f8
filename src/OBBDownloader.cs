/*
 * Makes sure the main expansion file is there before loading the SplashScreen scene. With no
 * expansion path, or with the main file already present, it loads the scene at once. Otherwise it
 * starts the fetch, polls every half second until the main file appears, loads it through the
 * cache and waits one more frame before switching scenes.
 */
using UnityEngine;
using System.Collections;

public class OBBDownloader : MonoBehaviour
{

    void Start()
    {
        StartCoroutine("DownloadOBBs");
    }

    IEnumerator DownloadOBBs()
    {
        string expPath = GooglePlayDownloader.GetExpansionFilePath();
        if (expPath == null)
        {
            Application.LoadLevel("SplashScreen");
            yield break;
        }
        string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
        string patchPath = GooglePlayDownloader.GetPatchOBBPath(expPath);
        if (mainPath != null)
        {
            Application.LoadLevel("SplashScreen");
            yield break;
        }
        GooglePlayDownloader.FetchOBB();
        do
        {
            yield return new WaitForSeconds(0.5f);
            mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);
        }
        while (mainPath == null);
        string uri = "file://" + mainPath;

        WWW www = WWW.LoadFromCacheOrDownload(uri, 0);

        yield return www;
        yield return null;
        Application.LoadLevel("SplashScreen");
    }
}
