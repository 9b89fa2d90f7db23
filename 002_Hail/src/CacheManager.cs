/*
 * Keeps a small on-disk PNG cache of textures in a "CachedImages" folder under Unity's temporary
 * cache path. Awake creates the folder or, when it already exists, trims it to the newest files.
 * If creating the folder fails, caching is switched off, saves do nothing and loads return null.
 * Write and read errors are swallowed, so a failure shows only as a missing file or a null
 * texture.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Manages and stores local resources.
/// </summary>
public class CacheManager : MonoBehaviour
{	
	#region Singleton
	private static CacheManager _instance;	
	public static CacheManager Instance{ get { return _instance; } }
	#endregion
	
	private string directoryPath = string.Empty;
	private bool cacheEnabled = true;
	
	/// <summary>
	/// Number of files PurgeCache keeps.
	/// </summary>
	private int cacheSize = 10;
	
	private void Awake()
	{
		_instance = this;
		
		directoryPath = Path.Combine(Application.temporaryCachePath, "CachedImages");
		
		if(!Directory.Exists(directoryPath))
		{
			try
			{
				Directory.CreateDirectory(directoryPath);	
			}
			catch(Exception)
			{
				cacheEnabled = false;
			}
		}
		else
		{
			// Clear out older files.
			PurgeCache();
		}
	}
	
	public void SaveTextureToCache(Texture2D tex, string filename)
	{
		if(!cacheEnabled)
			return;
		
		try
		{
			// Write file.
			string fullpath = Path.Combine(directoryPath, filename);
			File.WriteAllBytes(fullpath, tex.EncodeToPNG()); // Write PNG file and path
		}
		catch(Exception)
		{
		}
	}
	
	public void PurgeCache()
	{
		DirectoryInfo info = new DirectoryInfo(directoryPath);
		FileInfo[] files = info.GetFiles();
		
		// Sorts newest first by last write time and deletes everything past the first cacheSize
		// files; with 13 files, the 3 oldest are deleted.
		foreach(FileInfo f in files.OrderByDescending(x => x.LastWriteTime).Skip(cacheSize))
		{
			Debug.LogError("CacheManager: Purging: " + f.Name);
			f.Delete();
		}
	}
	
	public Texture2D LoadTexture(string filename)
	{
		if(!cacheEnabled)
			return null;
		
		string fullpath = Path.Combine(directoryPath, filename);
		if(!File.Exists(fullpath))
		{
			return null;
		}		
		try
		{
			Texture2D tex;
			
			// Get bytes and convert to texture.
			byte[] imageBytes = File.ReadAllBytes(fullpath);
			// The 1x1 size is only a placeholder; LoadImage resizes the texture to the decoded
			// image.
			tex = new Texture2D(1, 1);
			tex.LoadImage(imageBytes);

			return tex;
		}
		catch(Exception)
		{
		}
		
		return null;
	}

	public void GetCachedTextures()
	{
		List<string> filenames = new List<string>();

		string[] lists = Directory.GetFiles (directoryPath);
		for (int i = 0; i < lists.Length; ++i) 
		{
		}
	}
}
