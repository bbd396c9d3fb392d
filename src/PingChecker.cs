/*
 * Does the same signature lookup as DNSChecker: it reads the hash code of the package's first
 * signing signature through the Android bridge. CheckPing compares that hash with a fixed number
 * plus SceneLoader.networkIdConst. A failed lookup or an empty signature list gives 0.
 */
using System;
using UnityEngine;

public class PingChecker : MonoBehaviour
{
	static int GetNetworkPing() {
        try {
            using(AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            using(AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            using(AndroidJavaObject obj_PackageManager = obj_Activity.Call<AndroidJavaObject>("getPackageManager")) {
                string PackageName = obj_Activity.Call<string>("getPackageName");
			    int GET_SIGNATURES = 64; // GET_SIGNATURES = 64;
                using(AndroidJavaObject packageInfo = obj_PackageManager.Call<AndroidJavaObject>("getPackageInfo", PackageName, GET_SIGNATURES))
                {
                    AndroidJavaObject[] signatures = packageInfo.Get<AndroidJavaObject[]>("signatures");

                    if (signatures != null && signatures.Length > 0) {
                        int NetPingSha = signatures[0].Call<int>("hashCode");
						return NetPingSha;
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

	public static bool CheckPing() {
		// This reads the same hash as DNSChecker.CheckDNS but uses a different constant. Both
		// checks pass together only when 1987057675 plus NetworkDNSConst() equals 1987057081 plus
		// networkIdConst.
		if(GetNetworkPing() == 1987057081 + SceneLoader.networkIdConst) {
			return true;
		}
		return false;
	}
}
