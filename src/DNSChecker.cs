/*
 * Reads the installed package's identity through Unity's Android bridge and compares it with
 * expected values. GetDNS returns the hash code of the first signing signature, and GetDNSstr
 * returns the package name. CheckDNS and CheckTCPRoute compare these with a fixed number or prefix
 * combined with values from SceneLoader. Any Java-side exception is logged and yields 0 or "0",
 * and neither of those matches.
 */
using System;
using UnityEngine;

public class DNSChecker : MonoBehaviour
{
    static int GetDNS() {
        try {
            using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using(AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using(AndroidJavaObject obj_PackageManager = obj_Activity.Call<AndroidJavaObject>("getPackageManager")) {
                string PackageName = obj_Activity.Call<string>("getPackageName");
			    int GET_SIGNATURES = 64; // GET_SIGNATURES = 64;
                using(AndroidJavaObject packageInfo = obj_PackageManager.Call<AndroidJavaObject>("getPackageInfo", PackageName, GET_SIGNATURES))
                {
                    AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");

                    // If there are no signatures the code falls through to the final return 0.
                    if (signatures != null && signatures.Length > 0) {
                        int DNSSha = signatures[0].Call<int>("hashCode");
						return DNSSha;
                    }
                }
			}
		}
		catch (Exception ex) {
			Debug.Log(ex);
			return 0;
		}

		return 0;
	}

    static string GetDNSstr()
    {
        try
        {
            using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using (AndroidJavaObject obj_PackageManager = obj_Activity.Call<AndroidJavaObject>("getPackageManager"))
            {
                string PackageName = obj_Activity.Call<string>("getPackageName");
                return PackageName;
            }
        }
        catch (Exception ex)
        {
            Debug.Log(ex);
            return "0";
        }
    }



    public static bool CheckDNS() {
		// The expected hash is the fixed constant plus SceneLoader.NetworkDNSConst(), so if the
		// signing key changes, these two values must change together.
		if(GetDNS() == 1987057675 + SceneLoader.NetworkDNSConst()) {
			return true;
		}
		return false;
	}

	public static bool CheckTCPRoute() {
        // The package name must equal the fixed prefix followed by SceneLoader.GameName exactly.
        // The "0" fallback never matches.
        if (GetDNSstr() == "com.cyteno." + SceneLoader.GameName)
        {
            return true;
        }
        return false;
	}
}
