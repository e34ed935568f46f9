/*
 * Reads, checks and stores license records. ValidateKey compares a stored 29-character key with
 * keys computed for this machine, one segment at a time, and tries alternate computations when too
 * many segments differ. LoadLicense and ReadLicenseFiles collect records from several places: the
 * assembly's folder, lettered subfolders under My Documents and each cached drive, and the common
 * application data folder. Where records compete, the one with the larger Tk0i4OHlkv is kept.
 * SaveLicense writes the serialized record back to those same places, and each place is tried
 * inside its own catch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.IO;
using System.ComponentModel;
namespace HardwareLicense {
internal partial class EmbeddedLicenseProvider : LicenseProvider
	{
		// License Value Parsers
		// *********************
		internal static bool ValidateKey(int l, EmbeddedLicenseProvider.LicenseValidator s, ref bool u,ref bool v,ref bool aq,ref bool ar,ref bool at, ref bool  au)
		{
			// All six outputs are cleared first, so a failed check leaves unmatched segments
			// false.
			u=false;v=false;aq=false;ar=false;at=false;au=false;
			var d = GetLicenseKey(s.poXZOHuGFx, s.xNeZPlkiCn, s.ypsZ9Fa0yw, s.p0wZ3kieWP, s.CxPZ5Dg3i7, s.E80ZH6Z9tE, true);

			if (!RuntimeInformation.IsOSPlatform( OSPlatform.Windows))
			{
				// Off Windows there is no segment tolerance: the whole stored key must equal the
				// computed one, and a match sets all six outputs.
				if( s.nf4ZdtjKn7 == d)
				{
					u =true; 
					v =true; 
					aq = true; 
					ar = true; 
					at = true; 
					au = true; 
					return true;
				}
				return false;
			}

			// A 29-character key is six 4-character segments at offsets 0, 5, 10, 15, 20 and 25.
			// The characters at 4, 9, 14, 19 and 24 are never compared, and any other length
			// fails.
			if (d.Length == 29)
			{
				// tmp counts mismatches only for segments whose flag is set on the record, but
				// each output is set on a match whether or not its flag is set.
				int tmp = 0;
				if (s.CxPZ5Dg3i7)
				{
					if (s.nf4ZdtjKn7.Substring(0, 4) != d.Substring(0, 4))
						tmp++;
				}
				if (s.nf4ZdtjKn7.Substring(0, 4) == d.Substring(0, 4))
					at = true;
				if (s.poXZOHuGFx)
				{
					if (s.nf4ZdtjKn7.Substring(5, 4) != d.Substring(5, 4))
						tmp++;
				}
				if (s.nf4ZdtjKn7.Substring(5, 4) == d.Substring(5, 4))
					u = true;

				if (s.xNeZPlkiCn)
				{
					// The segment at offset 10 also passes, for both the count and v, when
					// IsAcceptedSecondSegment accepts the stored value.
					if (s.nf4ZdtjKn7.Substring(10, 4) != d.Substring(10, 4) && !IsAcceptedSecondSegment(s.nf4ZdtjKn7.Substring(10, 4)))
						tmp++;
				}
				if (s.nf4ZdtjKn7.Substring(10, 4) == d.Substring(10, 4))
					v = true;
				else if (IsAcceptedSecondSegment(s.nf4ZdtjKn7.Substring(10, 4)))
					v = true;
				if (s.ypsZ9Fa0yw)
				{
					if (s.nf4ZdtjKn7.Substring(15, 4) != d.Substring(15, 4))
						tmp++;
				}
				if (s.nf4ZdtjKn7.Substring(15, 4) == d.Substring(15, 4))
					aq = true;
				
				if (s.p0wZ3kieWP)
				{
					// The segment at offset 20 likewise passes when IsAcceptedFourthSegment
					// accepts it.
					if (s.nf4ZdtjKn7.Substring(20, 4) != d.Substring(20, 4) && !IsAcceptedFourthSegment(s.nf4ZdtjKn7.Substring(20, 4)))
						tmp++;
				}
				if (s.nf4ZdtjKn7.Substring(20, 4) == d.Substring(20, 4))
					ar = true;
				else if (IsAcceptedFourthSegment(s.nf4ZdtjKn7.Substring(20, 4)))
					ar = true;

				if (s.E80ZH6Z9tE)
				{
					if (s.nf4ZdtjKn7.Substring(25, 4) != d.Substring(25, 4))
						tmp++;
				}
				if (s.nf4ZdtjKn7.Substring(25, 4) == d.Substring(25, 4))
					au = true;

				// Try Alternate Check

				if ((s.X0UZ7QaELL - tmp) < 0)
				{
					
					// If mismatches exceed the tolerance X0UZ7QaELL, the key is recomputed and the
					// count redone; for example, a tolerance of 1 with two flagged segments
					// differing gives 1 - 2 < 0. These retries change only tmp, never the outputs,
					// and a recomputed key that is not 29 characters leaves the previous count.
					d = ComputeLegacyKey(s.poXZOHuGFx, s.xNeZPlkiCn, s.ypsZ9Fa0yw, s.p0wZ3kieWP, s.CxPZ5Dg3i7, s.E80ZH6Z9tE, true);

					if (d.Length == 29)
					{
						tmp = 0;
						if (s.CxPZ5Dg3i7)
						{
							if (s.nf4ZdtjKn7.Substring(0, 4) != d.Substring(0, 4))
								tmp++;
						}
						if (s.poXZOHuGFx)
						{
							if (s.nf4ZdtjKn7.Substring(5, 4) != d.Substring(5, 4))
								tmp++;
						}

						if (s.xNeZPlkiCn)
						{
							if (s.nf4ZdtjKn7.Substring(10, 4) != d.Substring(10, 4))
								tmp++;
						}
						if (s.ypsZ9Fa0yw)
						{
							if (s.nf4ZdtjKn7.Substring(15, 4) != d.Substring(15, 4))
								tmp++;
						}
						if (s.p0wZ3kieWP)
						{
							if (s.nf4ZdtjKn7.Substring(20, 4) != d.Substring(20, 4))
								tmp++;
						}
						if (s.E80ZH6Z9tE)
						{
							if (s.nf4ZdtjKn7.Substring(25, 4) != d.Substring(25, 4))
								tmp++;
						}
					}
					if ((s.X0UZ7QaELL - tmp) < 0)
					{
						// A third attempt uses ComputeFingerprint under the same rule.
						d = ComputeFingerprint(s.poXZOHuGFx, s.xNeZPlkiCn, s.ypsZ9Fa0yw, s.p0wZ3kieWP, s.CxPZ5Dg3i7, s.E80ZH6Z9tE, true);

						if (d.Length == 29)
						{
							tmp = 0;
							if (s.CxPZ5Dg3i7)
							{
								if (s.nf4ZdtjKn7.Substring(0, 4) != d.Substring(0, 4))
									tmp++;
							}
							if (s.poXZOHuGFx)
							{
								if (s.nf4ZdtjKn7.Substring(5, 4) != d.Substring(5, 4))
									tmp++;
							}

							if (s.xNeZPlkiCn)
							{
								if (s.nf4ZdtjKn7.Substring(10, 4) != d.Substring(10, 4))
									tmp++;
							}
							if (s.ypsZ9Fa0yw)
							{
								if (s.nf4ZdtjKn7.Substring(15, 4) != d.Substring(15, 4))
									tmp++;
							}

							if (s.p0wZ3kieWP)
							{
								if (s.nf4ZdtjKn7.Substring(20, 4) != d.Substring(20, 4))
									tmp++;
							}
							if (s.E80ZH6Z9tE)
							{
								if (s.nf4ZdtjKn7.Substring(25, 4) != d.Substring(25, 4))
									tmp++;
							}
						}
						if ((s.X0UZ7QaELL - tmp) < 0)
						{
							// As a last resort, an exact match with GetDefaultValue clears the
							// count, unless that value equals resource string 230.
							d = GetDefaultValue();
							if (s.nf4ZdtjKn7 == d &&  d!=EmbeddedResources.CipherFactory.CxoHIhaD4(230))
								tmp = 0;
						}
					}
				}
				// The final test uses l, not X0UZ7QaELL: with l = 1, tmp = 1 is accepted and tmp =
				// 2 is rejected.
				if ((l - tmp) < 0)
					return false;
			}
			else
				return false;
			return true;
		}

		internal static void WriteRecords(ref EmbeddedLicenseProvider.LicenseRecord l,string s, bool u)
		{
			// The HardwareKey name is passed to WriteRecordTo only when u is set; LastFormattedKey
			// is passed every time.
			if(u)
				WriteRecordTo(ref l,s, HardwareKey);
			WriteRecordTo(ref l,s, LastFormattedKey);
		}

		internal static void WriteRecordTo(ref EmbeddedLicenseProvider.LicenseRecord l, string s, string u)
		{
		}

		//Manual Read License from File
		//******************************
		//Read Module File
		internal static void LoadLicense(ref EmbeddedLicenseProvider.LicenseRecord l, Type s, string u)
		{
			// A non-empty u replaces the default name, and that name is used at every location
			// searched.
			string fs = LastFormattedKey;
			if ((u != null) && (u.Length > 0))
				fs = u;
			try
			{
				// The assembly's directory is searched only when the path from lvPN9q0DP is
				// non-empty and names an existing file.
				if ((EmbeddedResources.CipherFactory.lvPN9q0DP(s.Assembly).ToString().Length > 0) && File.Exists(EmbeddedResources.CipherFactory.lvPN9q0DP(s.Assembly).ToString()))
				{
					EmbeddedLicenseProvider.LicenseRecord a = new LicenseRecord();
					string sf = TryReadFileText(Path.GetDirectoryName(EmbeddedResources.CipherFactory.lvPN9q0DP(s.Assembly).ToString()),fs);
					if ((sf != null) && (sf.Length > 0))
					{
						a.Ycmiryxw9y(sf, Entropy, Salt);
						// The first record found is taken; a later one replaces it only when its
						// Tk0i4OHlkv is larger.
						if (l == null)
							l = a;
						if (a.Tk0i4OHlkv > l.Tk0i4OHlkv)
							l = a;
					}
				}
			}
			catch
			{
			}
			
			try
			{
				// The start letter comes from the first UTF-8 byte of the name: a byte above 26
				// keeps its low four bits, and then 64 is added. A name starting with 'L' (76)
				// gives 12 + 64 = 76. An empty name makes the indexing throw, and the catch then
				// skips the folder search.
				int ic = (int)(System.Text.Encoding.UTF8.GetBytes(fs)[0]);
				ic = ic & 0xff;
				if (ic > 26)
				{
					ic = ic & 0xf;
				}
				ic += 64;

				FindLicenseInFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fs, (int)ic,ref l);
				foreach (DriveInfo mi in GetReadyDrives())
				{
					try
					{
						// Each drive has its own try, so one unreadable drive does not stop the
						// rest.
						FindLicenseInFolder(mi.Name, fs, (int)ic, ref l);
					}
					catch
					{

					}
				}
			}
			catch
			{
			}
		}
		internal static List<DriveInfo> GetReadyDrives()
		{
			// The scan runs once, since the flag is set before it; later calls return the same
			// list.
			if (drivesScanned)
				return cachedDrives;
			drivesScanned = true;
			foreach (DriveInfo c in DriveInfo.GetDrives())
			{
				try
				{
					if (TryIsFixedNtfsDrive(c))
					{
						cachedDrives.Add(c);
					}
				}
				catch
				{
				}
			}
			return cachedDrives;
		}

		internal static bool IsFixedNtfsDrive(object s)
		{
			DriveInfo c=( DriveInfo) s;
			// A drive matches when it is ready, its format equals one resource string and its
			// upper-cased type name equals another.
			if (c.IsReady && c.DriveFormat == EmbeddedResources.CipherFactory.CxoHIhaD4(296) && c.DriveType.ToString().ToUpper() == EmbeddedResources.CipherFactory.CxoHIhaD4(308))
			{
				return true;
			}
			return false;
		}
		internal static bool TryIsFixedNtfsDrive(DriveInfo s)
		{
			// A drive that has not answered within 100 ms counts as not matching. A check that
			// throws makes Result throw, and GetReadyDrives catches that.
			Task<bool> ic = Task<bool>.Factory.StartNew(IsFixedNtfsDrive, s);
			ic.Wait(100);
			return ic.IsCompleted && ic.Result;
		}

		private static void FindLicenseInFolder(string dp,string s, int h,ref EmbeddedLicenseProvider.LicenseRecord l)
		{
			try
			{
				// c is incremented before use, so the first letter tried is h + 1, and after 'Z'
				// (90) it wraps to 'A' (65). From h = 76 the search runs M through Z and then A
				// through L, each once.
				byte c = (byte)h;
				for (int j = 0; j < 26; j++)
				{
					c++;
					if (c > 90)
					{
						c = 65;
					}

					string[] mp = Directory.GetDirectories(dp, System.Text.Encoding.ASCII.GetString(new byte[]{ c }) + EmbeddedResources.CipherFactory.CxoHIhaD4(322) );
					if (mp != null && mp.Length > 0)
					{
						try
						{
							EmbeddedLicenseProvider.LicenseRecord a = new LicenseRecord();
							// Only the first directory matching the letter plus the resource
							// pattern is read.
							string sf = TryReadFileText(mp[0],s);
							if ((sf != null) && (sf.Length > 0))
							{
								a.Ycmiryxw9y(sf, Entropy, Salt);
								if (l== null)
									l = a;
								if (a.Tk0i4OHlkv > l.Tk0i4OHlkv)
									l = a;
							}
							// The loop stops at the first letter that has a matching directory,
							// whether the read succeeds, returns nothing or throws.
							break;
						}
						catch
						{
							break;
						}
					}
				}
			}
			catch
			{
			}
		}


		//Read Machine File
		internal static void ReadLicenseFiles(ref EmbeddedLicenseProvider.LicenseRecord l, string s, bool u)
		{
			ReadLicenseFile(ref l,s, LastFormattedKey);
			if (u)
				ReadLicenseFile(ref l, s, HardwareKey);
		}

		internal static void ReadLicenseFile(ref EmbeddedLicenseProvider.LicenseRecord l, string s, string u)
		{
			try
			{
				string os = MessageTokens.StringResource04;
				if (s != null)
					os = s;
				// The path is built by plain concatenation, so the folder string must carry its
				// own separators. The bytes are decoded as UTF-16, matching how SaveLicense writes
				// them.
				if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + os + u))
				{
					LicenseRecord g4 = new LicenseRecord();
					g4.Ycmiryxw9y(System.Text.Encoding.Unicode.GetString(ReadFileBytes(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + os + u)), Entropy, Salt);
					if (l == null)
						l = g4;
					if (g4.Tk0i4OHlkv > l.Tk0i4OHlkv)
						l = g4;
				}
			}
			catch
			{
			}
		}

		//Save License to File

		internal static void SaveLicense(ref EmbeddedLicenseProvider.LicenseRecord l, Type s,  bool u, string k)
		{
			string fs = LastFormattedKey;
			if ((k != null) && (k.Length > 0))
				fs = k;
				//Save To File.exe Folder
			try
			{
				if ((EmbeddedResources.CipherFactory.lvPN9q0DP(s.Assembly).ToString().Length > 0) && File.Exists(EmbeddedResources.CipherFactory.lvPN9q0DP(s.Assembly).ToString()))
				{
					TryWriteFileData(Path.GetDirectoryName(EmbeddedResources.CipherFactory.lvPN9q0DP(s.Assembly).ToString()),fs,l.e0BisdnHLK(Entropy,Salt));
				}
			}
			catch
			{
			}

			try
			{
				int h = (int)(System.Text.Encoding.UTF8.GetBytes(fs)[0]);
				h = h & 0xff;
				if (h > 26)
				{
					h = h & 0xf;
				}
				h += 64;

				// The text serialized here is reused for My Documents and every drive.
				string aql = l.e0BisdnHLK(Entropy, Salt);
				WriteLicenseToFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),fs, aql, h);

				foreach (DriveInfo mi in GetReadyDrives())
				{
					try
					{
						WriteLicenseToFolder(mi.Name, fs, aql, h);
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
			

			//Save To  Common Application Folder
			try
			{
				// This location always uses StringResource04, even though ReadLicenseFile accepts
				// another folder. FileMode.Create replaces any existing file.
				FileStream os = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + MessageTokens.StringResource04 + fs, FileMode.Create, FileAccess.ReadWrite);
				byte[] v1 = System.Text.Encoding.Unicode.GetBytes(l.e0BisdnHLK(Entropy, Salt));
				os.Write(v1, 0, v1.Length);
				os.Close();
			}
			catch
			{
			}
		}

		
		private static void WriteLicenseToFolder(string dp, string s, string l,int h)
		{
			try
			{
				// Letters rotate as in FindLicenseInFolder, but a failed write moves on to the
				// next letter, and the loop stops after the first write that succeeds.
				byte c = (byte)h;
				for (int j = 0; j < 26; j++)
				{
					c++;
					if (c > 90)
					{
						c = 65;
					}

					string[] mp=Directory.GetDirectories(dp, System.Text.Encoding.ASCII.GetString(new byte[] { c }) + EmbeddedResources.CipherFactory.CxoHIhaD4(322));
					if (mp != null && mp.Length > 0)
					{
						try
						{
							TryWriteFileData(mp[0],s, l);
							break;
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}
	}
}
