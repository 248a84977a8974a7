/*
 * Exposes file system operations as test keywords. InitializeKeywords binds each keyword name and
 * its argument list to a handler, and each handler reads its named arguments from the ActionCall.
 * The copy, move and delete handlers pass work to private helpers, which rethrow file system
 * exceptions as TestException so that failures show up as test errors. The existence checks throw
 * a TestException with the caller's ErrorMessage when their condition fails. Handlers return null
 * on success, except GetFilesList, which returns its result through
 * TestFunctionReturnValues.Create.
 */
using System;
using System.IO;
using NorbeRio.SyraDex;

internal class FileOperationTests : KeywordLibraryBase
{
	public override string Name
	{
		get
		{
			return XorCipher.XorTransform("", 63268);
		}
	}

	/// <summary>
	/// Registers the keyword functions that this library provides
	/// </summary>
	internal override void InitializeKeywords()
	{
		// Handlers look up arguments by the names listed in the second string, so a renamed
		// argument must also be renamed in the matching indexer lookup.
		this.AddKeyword("CopyFolder", "FileName, DestPath", CopyFolder);
		this.AddKeyword("CopyFile", "FileName, DestPath", CopyFile);
		this.AddKeyword("CheckIfFileDirExists", "FilePath, ErrorMessage", CheckIfFileDirExists);
		this.AddKeyword("CheckIfFileDirNotExists", "FilePath, ErrorMessage", CheckIfFileDirNotExists);
		this.AddKeyword("GetFilesList", "FileDir, *FilesListVariable", GetFilesList);
		// This name is bound to the same CopyFolder handler, so both keywords behave identically.
		this.AddKeyword(XorCipher.XorTransform("", 60920), "FileName, DestPath", CopyFolder);
		this.AddKeyword("MoveFile", "FileName, DestPath", MoveFile);
		this.AddKeyword("DeleteFile", "FilePath", DeleteFile);
		this.AddKeyword("DeleteFolder", "FilePath, " + XorCipher.XorTransform("", 58677) + "=false", DeleteFolder);
		this.AddKeyword(XorCipher.XorTransform("", 60102), "FilePath, ErrorMessage", CheckIfPathExists);
		this.AddKeyword(XorCipher.XorTransform("", 57634), "FilePath, ErrorMessage", CheckIfPathExists);
	}



	TestFunctionReturnValues CopyFolder(ActionCall i)
	{
		string sourceDir = i["FileName"];
		string destDir = i["DestPath"];

		CopyFolder(sourceDir, destDir);
		return null;
	}



	/// <summary>
	/// Copies recursively: it copies the files in source first, then calls itself for each
	/// subdirectory. For example, source C:\a holding x.txt and subfolder b copies x.txt to
	/// dest\x.txt, then calls CopyFolder(C:\a\b, dest\b\).
	/// </summary>
	private void CopyFolder(string source, string dest)
	{
		if (!string.IsNullOrEmpty(dest))
		{
			// CreateDirectory also creates missing parent folders and does nothing if dest already
			// exists.
			System.IO.Directory.CreateDirectory(dest);
		}

		string[] filenames = System.IO.Directory.GetFiles(source);
		for (int i = 0; i < filenames.Length; i++)
		{
			string sourceFilename = filenames[i];
			string destinationFilename = System.IO.Path.Combine(dest, System.IO.Path.GetFileName(sourceFilename));
			CopyIndividualFile(sourceFilename, destinationFilename);
		}

		// Now copy all of the sub directories
		string[] dirNames = System.IO.Directory.GetDirectories(source, "*");
		for (int j = 0; j < dirNames.Length; j++)
		{
			// GetDirectories returns paths without a trailing separator, so GetFileName gives the
			// last folder name, which is appended under dest.
			CopyFolder(dirNames[j], System.IO.Path.Combine(dest, System.IO.Path.GetFileName(dirNames[j]) + System.IO.Path.DirectorySeparatorChar));
		}

	}

	TestFunctionReturnValues CopyFile(ActionCall i)
	{
		string sourceFile = i["FileName"];
		string destPath = i["DestPath"];

		CopyIndividualFile(sourceFile, destPath);
		return null;
	}

	private void CopyIndividualFile(string source, string dest)
	{
		try
		{
			// This File.Copy overload does not overwrite, so an existing destination file fails
			// the copy; the original exception becomes the inner exception.
			File.Copy(source, dest);
		}
		catch (Exception ex)
		{
			throw new TestException("File system error", ex);
		}
	}

	private TestFunctionReturnValues CheckIfFileDirExists(ActionCall i)
	{
		string filePath = i["FilePath"];
		string errorStatement = i["ErrorMessage"];

		if (File.Exists(filePath) == false)
		{
			throw new TestException(errorStatement, string.Format("expected file [{0}] to exist", filePath));
		}
		return null;
	}

	private TestFunctionReturnValues CheckIfFileDirNotExists(ActionCall i)
	{
		string filePath = i["FilePath"];
		string errorStatement = i["ErrorMessage"];

		if (File.Exists(filePath) == true)
		{
			throw new TestException(errorStatement, string.Format("expected file [{0}] NOT to exist, but it does", filePath));
		}
		return null;
	}

	private TestFunctionReturnValues CheckIfPathExists(ActionCall i)
	{
		string filePath = i["FilePath"];
		string errorStatement = i["ErrorMessage"];

		// Passes when the path names either a file or a directory.
		if (File.Exists(filePath) == false && Directory.Exists(filePath) == false)
		{
			throw new TestException(errorStatement, string.Format(XorCipher.XorTransform("", 57559), filePath));
		}
		return null;
	}

	private TestFunctionReturnValues DeleteFolder(ActionCall i)
	{
		string folderPath = i["FilePath"];

		i.ArgAsBool(XorCipher.XorTransform("", 58677));

		// The lowercased path must contain a fixed substring before anything is deleted; otherwise
		// the keyword fails at once.
		if (!folderPath.ToLower().Contains(XorCipher.XorTransform("", 61799)))
		{
			throw new TestException(XorCipher.XorTransform("", 59947));
		}

		try
		{
			DeleteTopFolder(folderPath);
		}
		catch (Exception)
		{
			// Any failure from DeleteTopFolder, including its own missing-folder TestException, is
			// replaced by this single message.
			throw new TestException(XorCipher.XorTransform("", 61658));
		}

		return null;
	}

	/// <summary>
	/// Deletes depth-first, so each subfolder is removed before its parent.
	/// </summary>
	private void DeleteTopFolder(string folderPath)
	{
		if (!System.IO.Directory.Exists(folderPath))
		{
			throw new TestException("Cannot delete folder because it does not exist");
		}

		string[] subDirPaths = System.IO.Directory.GetDirectories(folderPath);
		for (int i = 0; i < subDirPaths.Length; i++)
		{
			DeleteTopFolder(subDirPaths[i]);
		}

		try
		{
			System.IO.Directory.Delete(folderPath, true);
		}
		catch (System.IO.IOException)
		{
			// For some reason in tests, trying to delete a directory before it has a chance to exit
			// from the test can result in an error.  But catching the error and then trying again has 
			// been shown to solve the problem in tests.
			System.IO.Directory.Delete(folderPath, true);
		}
	}

	private TestFunctionReturnValues MoveFile(ActionCall i)
	{
		string sourceFile = i["FileName"];
		string destPath = i["DestPath"];

		MoveIndividualFile(sourceFile, destPath);
		return null;
	}

	private void MoveIndividualFile(string source, string dest)
	{
		try
		{
			// File.Move throws if dest already exists; the error is wrapped like a copy failure.
			File.Move(source, dest);
		}
		catch (Exception ex)
		{
			throw new TestException("File system error", ex);
		}
	}

	private TestFunctionReturnValues DeleteFile(ActionCall i)
	{
			string filePath = i["FilePath"];
			try
			{
				// File.Delete does not throw when the file is absent, so a missing file still
				// counts as success.
				System.IO.File.Delete(filePath);
			}
			catch (Exception ex)
			{
				throw new TestException("Cannot delete file in system", ex);
			}
			return null;
	}

	private TestFunctionReturnValues GetFilesList(ActionCall i)
	{
		string fileDir = i["FileDir"];

		// Each variable argument is appended as a further path segment, so FileDir C:\data with
		// arguments logs and a.txt returns C:\data\logs\a.txt; a rooted segment discards the
		// segments before it.
		for (int j = 0; j < i.VariableArgs.Count; j++)
		{
			fileDir = System.IO.Path.Combine(fileDir, i.VariableArgs[j]);
		}

		return TestFunctionReturnValues.Create(fileDir);
	}
}
