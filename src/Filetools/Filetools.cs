/*
 * Collects files from a directory tree into a list of name and full-path pairs, which callers can
 * then filter by name, sort and open. BuildList wraps each file in a MyFileInfo, which keeps only
 * the two strings and checks the disk again on every Exists or Run call.
 */
using System.Collections.Generic;

namespace Filetools
{
	public class MyFileInfo
	{
		private string _name;
		private string _fullname;

		public MyFileInfo(string name, string fullname)
		{
			_name = name;
			_fullname = fullname;

		}
		public string GetName()
		{
			return _name;
		}
		public string GetFullName()
		{
			return _fullname;
		}
		public bool Exists()
		{
			System.IO.FileInfo info = new System.IO.FileInfo(_fullname);
			return info.Exists;

		}

		public void Run()
		{
			System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
			startInfo.FileName = "xdg-open";
			// Quoting keeps a path with spaces as one argument to xdg-open.
			startInfo.Arguments = "\"" + _fullname + "\"";
			if (this.Exists())
			{

				try
				{
					System.Diagnostics.Process.Start(startInfo);
				}

				catch
				{
				}

			}

		}



	}

	public class FileList<T> : List<MyFileInfo>
	{
		public void BuildList(string SearchPath, int RecursionLevel, string _Pattern,
			List<string> excludes)
		{
			System.IO.DirectoryInfo CurrentDir = new System.IO.DirectoryInfo(SearchPath);
			System.IO.DirectoryInfo[] DIRs = CurrentDir.GetDirectories();

			// Depth drops by one per level and recursion stops only at exactly 1: level 1 reads
			// just SearchPath, level 2 adds its direct subdirectories, and 0 or a negative value
			// never reaches 1, so the whole tree is read. Files from subdirectories are added
			// before the current directory's files.
			if (RecursionLevel != 1)
			{
				foreach (System.IO.DirectoryInfo d in DIRs)
				{
					BuildList(d.FullName, RecursionLevel - 1, _Pattern, excludes);
				}
			}

			System.IO.FileInfo[] FILEs = null;
			// A null or empty pattern lists every file.
			if (string.IsNullOrEmpty(_Pattern))
			{
				FILEs = CurrentDir.GetFiles();
			}
			else
			{
				FILEs = CurrentDir.GetFiles(_Pattern);
			}
			foreach (System.IO.FileInfo file in FILEs)
			{
				// Names are matched as Exclude does: the whole file name, case-sensitive.
				if (!excludes.Contains(file.Name))
					Add(new MyFileInfo(file.Name, file.FullName));
			}
		}

		public void BuildList(string SearchPath, int RecursionLevel, string _Pattern)
		{
			System.IO.DirectoryInfo CurrentDir = new System.IO.DirectoryInfo(SearchPath);
			System.IO.DirectoryInfo[] DIRs = CurrentDir.GetDirectories();

			if (RecursionLevel != 1)
			{
				foreach (System.IO.DirectoryInfo d in DIRs)
				{
					BuildList(d.FullName, RecursionLevel - 1, _Pattern);
				}
			}

			System.IO.FileInfo[] FILEs = null;
			if (string.IsNullOrEmpty(_Pattern))
			{
				FILEs = CurrentDir.GetFiles();
			}
			else
			{
				FILEs = CurrentDir.GetFiles(_Pattern);
			}
			foreach (System.IO.FileInfo file in FILEs)
			{
				Add(new MyFileInfo(file.Name, file.FullName));
			}
		}

		public void Exclude(string name)
		{
			for (int i = 0; i < Count; i++)
			{
				if (name == this[i].GetName())
				{
					RemoveAt(i);
					// Step back after a removal so the entry that shifted into slot i is tested
					// too, which removes every match.
					i--;
				}
			}

		}

		public void SortByName()
		{
			Sort(delegate(MyFileInfo i1, MyFileInfo i2)
			{
				return System.Collections.Generic.Comparer<string>.Default.
					Compare(i1.GetName(), i2.GetName());
			});
		}



	}


}
