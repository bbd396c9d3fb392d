/*
 * Detects outside edits to a named group of PlayerPrefs string entries by storing a hash of their
 * values under "CHECKSUM" plus the group key. Save recomputes and stores the hash after each
 * intended write. HasBeenEdited recomputes it and compares, and reports true when no checksum is
 * stored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class SafePlayerPrefs
{
	private string key;
    private List<string> properties = new List<string>();

    public SafePlayerPrefs(string key, params string[] properties){

		this.key = key;
        foreach(string str in properties){
            this.properties.Add(str);
        }
        // Only the first run stores a checksum, so values edited between runs are still noticed.
        if (!PlayerPrefs.HasKey ("CHECKSUM" + key)) {
            Save ();
        }
    }
    /// <summary>
    /// Joins each property's name, a colon and its value in list order, then appends key before
    /// calling Md5Sum. For example, properties a (value "5") and b (unset) give "a:5b:" followed by
    /// the key.
    /// </summary>
    private string GenerateChecksum(){

        string str = string.Empty;

        foreach(string pr in this.properties){
            str = str + pr + ":";
            if(PlayerPrefs.HasKey(pr)){
                str += PlayerPrefs.GetString(pr);
            }
        }
        return Md5Sum (str + key);
    }

    public void Save(){

		string checkStr = GenerateChecksum ();

		PlayerPrefs.SetString ("CHECKSUM" + key, checkStr);

		PlayerPrefs.Save ();
    }

	/// <summary>
	/// After any intended change to the listed entries, Save must run, or this method reports an
	/// edit.
	/// </summary>
	public bool HasBeenEdited(){

        if (!PlayerPrefs.HasKey ("CHECKSUM" + key)) {
			return true;
		}

		string storedChecksum = PlayerPrefs.GetString ("CHECKSUM" + key);
		string generatedChecksum = GenerateChecksum ();

		return !storedChecksum.Equals (generatedChecksum);
	}
}
