/*
 * Stands in for the Windows kernel32 profile functions (Get/WritePrivateProfileString,
 * GetPrivateProfileSection(Names), WritePrivateProfileSection) that ClientConfig.INIParser imports
 * on Windows. Compiled into the PanelManager assembly as the other half of the partial INIParser,
 * it reads and writes the INI files itself with the same buffer conventions: strings are copied
 * with a terminating NUL, lists are NUL-separated and end with a double NUL, the return value is
 * the number of characters copied without the terminating NUL, and sections and keys are matched
 * without regard to case. ANSI calls use Encoding.Default, the W call UTF-16.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ClientConfig
{
	public partial class INIParser
	{
		/// <summary>The ANSI code page of the profile files; UTF-8 is written without a byte-order mark.</summary>
		private static readonly Encoding Ansi = Encoding.Default.CodePage == 65001 ? new UTF8Encoding(false) : Encoding.Default;

		private sealed class ProfileFile
		{
			private readonly string _path;
			private readonly List<string> _lines;

			public ProfileFile(string path)
			{
				_path = path;
				_lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path, Ansi)) : new List<string>();
			}

			private static bool IsSection(string line, out string name)
			{
				string t = line.Trim();
				name = null;
				if (t.StartsWith("[") && t.IndexOf(']') > 0)
				{
					name = t.Substring(1, t.IndexOf(']') - 1).Trim();
					return true;
				}
				return false;
			}

			private static bool IsKey(string line, out string key, out string value)
			{
				key = value = null;
				string t = line.TrimStart();
				if (t.StartsWith(";") || t.StartsWith("["))
					return false;
				int eq = line.IndexOf('=');
				if (eq < 0)
					return false;
				key = line.Substring(0, eq).Trim();
				value = line.Substring(eq + 1).Trim();
				if (value.Length >= 2 && ((value[0] == '"' && value[value.Length - 1] == '"') || (value[0] == '\'' && value[value.Length - 1] == '\'')))
					value = value.Substring(1, value.Length - 2);
				return key.Length > 0;
			}

			/// <summary>Index of the section's header line and the index after its last line; -1 when missing.</summary>
			private int Find(string section, out int end)
			{
				end = -1;
				for (int i = 0; i < _lines.Count; i++)
				{
					string name;
					if (IsSection(_lines[i], out name) && string.Compare(name, section, true) == 0)
					{
						end = i + 1;
						while (end < _lines.Count && !IsSection(_lines[end], out name))
							end++;
						return i;
					}
				}
				return -1;
			}

			public List<string> SectionNames()
			{
				List<string> names = new List<string>();
				foreach (string l in _lines)
				{
					string name;
					if (IsSection(l, out name))
						names.Add(name);
				}
				return names;
			}

			/// <summary>The section's key=value lines (comments and blank lines left out); null when it is missing.</summary>
			public List<KeyValuePair<string, string>> Entries(string section)
			{
				int end;
				int start = Find(section, out end);
				if (start < 0)
					return null;
				List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();
				for (int i = start + 1; i < end; i++)
				{
					string k, v;
					if (IsKey(_lines[i], out k, out v))
						entries.Add(new KeyValuePair<string, string>(k, v));
				}
				return entries;
			}

			public string Get(string section, string key)
			{
				List<KeyValuePair<string, string>> entries = Entries(section);
				if (entries != null)
					foreach (KeyValuePair<string, string> e in entries)
						if (string.Compare(e.Key, key, true) == 0)
							return e.Value;
				return null;
			}

			/// <summary>Sets a key (null value deletes it; null key deletes the section).</summary>
			public void Set(string section, string key, string value)
			{
				int end;
				int start = Find(section, out end);
				if (key == null)
				{
					if (start >= 0)
						_lines.RemoveRange(start, end - start);
					return;
				}
				if (start < 0)
				{
					if (value == null)
						return;
					if (_lines.Count > 0 && _lines[_lines.Count - 1].Trim().Length > 0)
						_lines.Add("");
					_lines.Add("[" + section + "]");
					_lines.Add(key + "=" + value);
					return;
				}
				for (int i = start + 1; i < end; i++)
				{
					string k, v;
					if (IsKey(_lines[i], out k, out v) && string.Compare(k, key, true) == 0)
					{
						if (value == null)
							_lines.RemoveAt(i);
						else
							_lines[i] = key + "=" + value;
						return;
					}
				}
				if (value == null)
					return;
				int at = end;
				while (at > start + 1 && _lines[at - 1].Trim().Length == 0)
					at--;
				_lines.Insert(at, key + "=" + value);
			}

			public void ReplaceSection(string section, List<string> entryLines)
			{
				int end;
				int start = Find(section, out end);
				if (start < 0)
				{
					_lines.Add("[" + section + "]");
					_lines.AddRange(entryLines);
					return;
				}
				_lines.RemoveRange(start + 1, end - start - 1);
				_lines.InsertRange(start + 1, entryLines);
			}

			public void Save()
			{
				File.WriteAllLines(_path, _lines.ToArray(), Ansi);
			}
		}

		/// <summary>Copies text into the buffer with a terminating NUL, truncating as Windows does.</summary>
		private static uint CopyOut(string text, byte[] buffer, int nSize, Encoding enc, int charBytes)
		{
			if (nSize <= 0 || buffer == null)
				return 0;
			int max = nSize - 1;
			if (text.Length > max)
				text = text.Substring(0, max);
			byte[] bytes = enc.GetBytes(text);
			int n = Math.Min(bytes.Length, buffer.Length - charBytes);
			Array.Copy(bytes, buffer, n);
			for (int i = 0; i < charBytes && n + i < buffer.Length; i++)
				buffer[n + i] = 0;
			return (uint)(n / charBytes);
		}

		/// <summary>Copies a list as NUL-separated items ending in a double NUL; returns the characters copied without the last NUL.</summary>
		private static uint CopyList(List<string> items, byte[] buffer, int nSize)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in items)
			{
				if (sb.Length + s.Length + 2 > nSize)
					break;
				sb.Append(s).Append('\0');
			}
			byte[] bytes = Encoding.Default.GetBytes(sb.ToString());
			int n = Math.Min(bytes.Length, Math.Max(0, buffer.Length - 1));
			Array.Copy(bytes, buffer, n);
			if (n < buffer.Length)
				buffer[n] = 0;
			return (uint)n;
		}

		private static string DefaultText(byte[] lpDefault, Encoding enc)
		{
			if (lpDefault == null)
				return "";
			string s = enc.GetString(lpDefault);
			int nul = s.IndexOf('\0');
			return nul >= 0 ? s.Substring(0, nul) : s;
		}

		private static bool WritePrivateProfileString(string lpApplicationName, string lpKeyName, string lpString, string lpFileName)
		{
			ProfileFile f = new ProfileFile(lpFileName);
			f.Set(lpApplicationName, lpKeyName, lpString);
			f.Save();
			return true;
		}

		private static uint GetPrivateProfileString(string lpApplicationName, string lpKeyName, byte[] lpDefault, byte[] buffer, int nSize, string lpFileName)
		{
			ProfileFile f = new ProfileFile(lpFileName);
			if (lpApplicationName == null)
				return CopyList(f.SectionNames(), buffer, nSize);
			if (lpKeyName == null)
			{
				List<string> keys = new List<string>();
				List<KeyValuePair<string, string>> entries = f.Entries(lpApplicationName);
				if (entries != null)
					foreach (KeyValuePair<string, string> e in entries)
						keys.Add(e.Key);
				return CopyList(keys, buffer, nSize);
			}
			string value = f.Get(lpApplicationName, lpKeyName) ?? DefaultText(lpDefault, Encoding.Default);
			return CopyOut(value, buffer, nSize, Encoding.Default, 1);
		}

		private static uint GetPrivateProfileStringW(string lpApplicationName, string lpKeyName, byte[] lpDefault, byte[] buffer, int nSize, string lpFileName)
		{
			ProfileFile f = new ProfileFile(lpFileName);
			string value = f.Get(lpApplicationName, lpKeyName) ?? DefaultText(lpDefault, Encoding.Unicode);
			return CopyOut(value, buffer, nSize, Encoding.Unicode, 2);
		}

		private static uint GetPrivateProfileSectionNames(byte[] buffer, int nSize, string lpFileName)
		{
			return CopyList(new ProfileFile(lpFileName).SectionNames(), buffer, nSize);
		}

		private static uint GetPrivateProfileSection(string lpApplicationName, byte[] lpszReturnBuffer, int nSize, string lpFileName)
		{
			List<string> items = new List<string>();
			List<KeyValuePair<string, string>> entries = new ProfileFile(lpFileName).Entries(lpApplicationName);
			if (entries != null)
				foreach (KeyValuePair<string, string> e in entries)
					items.Add(e.Key + "=" + e.Value);
			return CopyList(items, lpszReturnBuffer, nSize);
		}

		private static bool WritePrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, string lpFileName)
		{
			List<string> lines = new List<string>();
			foreach (string item in Encoding.Default.GetString(lpszReturnBuffer).Split('\0'))
				if (item.Length > 0)
					lines.Add(item);
			ProfileFile f = new ProfileFile(lpFileName);
			f.ReplaceSection(lpAppName, lines);
			f.Save();
			return true;
		}
	}
}
