/*
 * File-system helpers used when unpacking a build vector: recursive folder deletion that first
 * resets file attributes, and ZIP extraction of a whole archive or of one entry.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class FileUtilities
{
	public static void DeleteFolder(string folderName)
	{
		if (folderName == null)
		{
			return;
		}
		// Failures are swallowed, so a folder that could not be removed stays in place without any
		// error.
		try
		{
			if (Directory.Exists(folderName))
			{
				// Resets file attributes first because a recursive Directory.Delete fails on
				// read-only files.
				ClearAttributes(folderName);
				Directory.Delete(folderName, true);
			}
		}
		catch (Exception)
		{
		}
	}

	private static void ClearAttributes(string folderName)
	{
		if (Directory.Exists(folderName))
		{
			string[] directoryPaths = Directory.GetDirectories(folderName);
			foreach (string directoryName in directoryPaths)
			{
				ClearAttributes(directoryName);
			}
			string[] filePaths = Directory.GetFiles(folderName);
			foreach (string filename in filePaths)
			{
				File.SetAttributes(filename, FileAttributes.Normal);
			}
		}
	}

	public static void Unzip(string zipFile, string outputDir)
	{
		ZipFile.ExtractToDirectory(zipFile, outputDir);
	}

	public static void UnzipSingleFile(string zipFile, string entryFileInZip, string outputDir)
	{
		using ZipArchive archive = ZipFile.OpenRead(zipFile);
		string outFilePath = Path.Combine(outputDir, entryFileInZip);
		// ZIP entry names use forward slashes, so a Windows-style path such as a\b.xml is
		// converted before lookup.
		ZipArchiveEntry entry = archive.GetEntry(entryFileInZip.Replace('\\', '/'));
		if (entry == null)
		{
			throw new FileNotFoundException("Entry '" + entryFileInZip + "' not found in '" + zipFile + "'.");
		}
		Directory.CreateDirectory(outputDir);
		entry.ExtractToFile(outFilePath, overwrite: true);
	}
}
