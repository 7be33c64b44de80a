using System;
using System.Collections;
using System.IO;

using Caltavio.Profile;

namespace MainApp
{
	/// <summary>
	/// Summary description for LinkFiles.
	/// </summary>
	public class LinkFiles
	{
		DirectoryInfo parent_di;
		CommonLogger CLogger;
		private string parentPath = "LinkFiles";

		/// <summary>
		/// Constructor... we.. build our parent path object and initilize it
		/// </summary>
		public LinkFiles()
		{
			CLogger = CommonLogger.Instance("SyncService");
			// parentPath is relative, so the folder resolves against the current working
			// directory.
			if (!Directory.Exists(parentPath))
			{
				// we need to create the directory
				parent_di = Directory.CreateDirectory(parentPath);
			}
			else
			{
				parent_di = new DirectoryInfo(parentPath);
			}
		}

		/// <summary>
		/// Our driver... told that we need to build a Arraylist of 
		/// LinkData objects.  Done.  This is done when ever we call
		/// BuildLinksAllLinks Form
		/// </summary>
		/// <returns>arraylist of LinkData objects</returns>
		public ArrayList getAllLinks()
		{			
			tdcslog.print("-------------------------------------");
			FileInfo[] f = parent_di.GetFiles("*.xml");
			ArrayList retVal = new ArrayList();
			foreach (FileInfo fi in f)
			{
				string name = fi.Name;
				// GetFiles("*.xml") can also match longer extensions, so the name is checked again
				// here.
				if (name.StartsWith("tdcsLinks_") && name.EndsWith(".xml"))
				{
					retVal.Add(new LinkData(parentPath + Path.DirectorySeparatorChar + name, CLogger));
				}
			}
			return (retVal);
		}


		/// <summary>
		/// this gets the next link file name.  go through the
		/// parent directory, parse out the files, and find 
		/// out what the max number is, and return that number 
		/// ##3 + 1.  this way we dont have to build the arraylist
		/// of existing links, when we only need ##3 + 1, too.
		/// </summary>
		/// <returns>string that will be the next link file name</returns>
		public string getNextLinkFileFullPath()
		{
			
			int fileMaxNum = 1;
			FileInfo[] f = parent_di.GetFiles("*.xml");
			foreach (FileInfo fi in f)
			{
				tdcslog.print(fi.Name);
				string name = fi.Name;
				if (name.StartsWith("tdcsLinks_") && name.EndsWith(".xml"))
				{
					//      1234567890   x   .xml
					// tdcsLinks_xxx.xml
					// name.SubString(10, (name.Length - 10) - 4)
					// ==> name.SubString(10, name.Length-14)
					string numName = name.Substring(10, name.Length - 14);// 4 is length of ".xml"
					tdcslog.print(">" + numName + "<");
					int x = 0;
					try
					{
						// Convert.ToInt16 throws past 32767, so larger numbers fall to 0 in the
						// catch.
						x = Convert.ToInt16(numName);
					}
					catch
					{
						x = 0;
					}
					// Files whose number part does not parse count as 0, so they never raise the
					// maximum above 1.
					if (fileMaxNum <= x)
					{
						// Keeps one past the highest number seen, e.g. tdcsLinks_007.xml makes
						// this 8.
						fileMaxNum = x + 1;
					}
				}
				
			}///for
			tdcslog.print(fileMaxNum.ToString());

			// read the  numberToReadPath of the FILES
			// if that number is less than what we have calculated
			// just return calculate it, but save is to the file, OTHERWISE,
			// return that number as the next to use
			string numberToReadPath = parent_di.FullName +
				Path.DirectorySeparatorChar + "numFile.txt";
			tdcslog.print(numberToReadPath);
			int fMax = 1;
			try
			{
				using (StreamReader sr = new StreamReader(numberToReadPath))
				{
					string temp = sr.ReadLine();
					if (temp != null && temp.Length > 0)
					{
						// numFile.txt holds the last number handed out, so the next candidate is
						// one past it; a missing or bad file leaves 1.
						fMax = Convert.ToInt16(temp) + 1;
					}
				}
			}
			catch (Exception ex)
			{
				tdcslog.print(ex.ToString());
				fMax = 1;
			}
			// Taking the larger of the two means a number is not reused even after its link file
			// has been deleted.
			if (fileMaxNum < fMax)
			{
				fileMaxNum = fMax;
			}
			
			// save the next number to the the FILES
			try
			{
				// The chosen number is written back before returning, so each call advances the
				// counter whether or not the caller creates the file.
				using (StreamWriter sw = new StreamWriter(numberToReadPath, false))
				{
					sw.WriteLine(fileMaxNum.ToString());
				}
			}
			catch (Exception ex)
			{
				tdcslog.print(ex.ToString());
			}

			string result = "";
			// Left-pads to three digits, so 7 gives "007"; numbers of four or more digits get no
			// padding.
			for(int i=0; i<3-fileMaxNum.ToString().Length; i++)
			{
				result += "0";
			}
			return (parentPath + Path.DirectorySeparatorChar + "tdcsLinks_" + result + fileMaxNum.ToString() + ".xml");
		}

	}///LinkFiles 
}
