using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Garvelix.PelroZo.IO
{
	/// <summary>
	/// Where the program keeps its files. Everything lies under one data folder: the folder named
	/// by the PELROZO_DATA environment variable, or PelroZo in the user's home folder when it is
	/// not set. Each folder is created when it is asked for.
	/// </summary>
	class StorageServices
	{
		/// <summary>
		/// The environment variable naming the data folder.
		/// </summary>
		const string DataFolderVariable = "PELROZO_DATA";

		static readonly StorageServices instance = new StorageServices();
		string uniqueDeviceIdentifier;

		StorageServices()
		{
		}

		public static StorageServices Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Read on every call, so a change of the setting applies to the next path asked for.
		/// </summary>
		string DataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable(DataFolderVariable);
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "PelroZo");
				return CreateFolder(path);
			}
		}

		static string CreateFolder(string path)
		{
			Directory.CreateDirectory(path);
			return path;
		}

		/// <summary>
		/// User documents: waypoints, sync data, error and crash logs.
		/// </summary>
		public string DocumentsPath
		{
			get { return DataPath; }
		}

		/// <summary>
		/// Flight logs.
		/// </summary>
		public string LogsPath
		{
			get { return CreateFolder(Path.Combine(DataPath, "Logs")); }
		}

		/// <summary>
		/// Saved routes.
		/// </summary>
		public string RoutesPath
		{
			get { return CreateFolder(Path.Combine(DataPath, "Routes")); }
		}

		/// <summary>
		/// Rendered terrain tiles kept between runs.
		/// </summary>
		public string TerrainCachePath
		{
			get { return CreateFolder(Path.Combine(DataPath, "TerrainCache")); }
		}

		/// <summary>
		/// The licence file installed by a sync; it need not exist.
		/// </summary>
		public string LicenseFile
		{
			get { return Path.Combine(DataPath, "license.lic"); }
		}

		/// <summary>
		/// Identifies this machine, the same on every run: a hash of the system's machine id, or
		/// of the machine name where there is none.
		/// </summary>
		public string UniqueDeviceIdentifier
		{
			get
			{
				if (uniqueDeviceIdentifier == null)
				{
					string source = null;
					foreach (string file in new string[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
					{
						if (File.Exists(file))
						{
							source = File.ReadAllText(file).Trim();
							if (source.Length > 0)
								break;
						}
					}
					if (string.IsNullOrEmpty(source))
						source = Environment.MachineName;
					using (SHA1 sha = SHA1.Create())
					{
						byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes("PelroZo device " + source));
						StringBuilder text = new StringBuilder();
						for (int i = 0; i < 16; i++)
							text.Append(hash[i].ToString("X2"));
						uniqueDeviceIdentifier = text.ToString();
					}
				}
				return uniqueDeviceIdentifier;
			}
		}
	}
}
