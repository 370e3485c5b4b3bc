/*
 * Loads and saves application options as an INI-style text file. Each property of Options,
 * including non-public and base-class ones, is a [section]; a section that is
 * CustomSerializedOptions reads and writes its own lines through the stream, while any other is
 * stored as Name=value lines matched to its public properties by reflection and converted by
 * PelroZoOptions. A missing file leaves the defaults in place.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.ComponentModel;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;

namespace Garvelix.PelroZo
{
	public class Options : PelroZoOptions
	{
		private ProxyServerOptions registrationOptions;
		private TimerServiceOptions timerServiceOptions;
		
		public Options()
		{
			this.registrationOptions = new ProxyServerOptions();
			this.timerServiceOptions = new TimerServiceOptions();
		}
		
		internal TimerServiceOptions TimerService
		{
			get { return this.timerServiceOptions; }
		}
		
		public ProxyServerOptions Registration
		{
			get { return this.registrationOptions; }
		}
	}
	
	internal static class IniOptionsSerializer
	{
		/// <summary>
		/// Reads until a header, takes the text between its first and last characters
		/// ("[Registration]" gives "Registration") and finds the matching property; lines of
		/// unknown sections are skipped until the next header.
		/// </summary>
		public static void DeserializeOptions(Options options, string path, ApplicationEnvironment environment)
		{
			if (!File.Exists(path))
				return;
			
			using (StreamReader reader = new StreamReader(path, Encoding.UTF8))
			{
				while (reader.Peek() != -1)
				{
					string line = reader.ReadLine();
					
					if (line.StartsWith("["))
					{
						string sectionName = line.Substring(1, line.Length - 2);
						
						while (true)
						{
							PropertyInfo prop = options.GetType().GetProperty(sectionName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
							if (prop == null)
								break;
							
							object section = prop.GetValue(options, null);
							CustomSerializedOptions custom = section as CustomSerializedOptions;
							if (custom != null)
							{
								custom.Deserialize(environment, reader);
								break;
							}
							else
							{
								// The helper stops after consuming the next header and returns its
								// name, so the loop handles that section at once; null means the
								// file ended.
								DeserializeOptions(reader, section, out sectionName);
								if (sectionName == null)
									break;
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Applies Name=value lines to the section's public instance properties until a header or
		/// the end of the file; keys with no matching property are ignored. Keys are not trimmed,
		/// so "Name = x" looks up "Name ".
		/// </summary>
		private static void DeserializeOptions(StreamReader reader, object options, out string optionsName)
		{
			optionsName = null;
			while (reader.Peek() != -1)
			{
				string line = reader.ReadLine();
				
				if (line.StartsWith("["))
				{
					optionsName = line.Substring(1, line.Length - 2);
					return;
				}
				
				// Split
				if (line.IndexOf('=') < 0)
					continue;
				string propertyName = line.Substring(0, line.IndexOf('='));
				// Splits at the first '=', so values may contain '=' themselves. A line with no
				// '=' is skipped.
				string rawData = line.Substring(line.IndexOf('=') + 1);

				// Bloody statics
				PropertyInfo prop = options.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
				if (prop != null)
					prop.SetValue(options, PelroZoOptions.ConvertFromString(prop.PropertyType, rawData), null);
			}
		}
		
		/// <summary>
		/// Creates the folder if needed and overwrites the whole file, writing a header for every
		/// property of Options.
		/// </summary>
		public static void SerializeOptions(Options options, string path, ApplicationEnvironment environment)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			
			using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
			{
				foreach (PropertyInfo sectionProperty in options.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
				{
					object section = sectionProperty.GetValue(options, null);
					writer.WriteLine("[" + sectionProperty.Name + "]");

					CustomSerializedOptions custom = section as CustomSerializedOptions;
					if (custom != null)
						custom.Serialize(environment, writer);
					else
						SerializeOptions(writer, sectionProperty.Name, section);
				}
			}
		}
		
		private static void SerializeOptions(StreamWriter writer, string optionsName, object options)
		{
			// This gets the attributes of the actual runtime type for extensibility!! :D
			foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(options))
			{
				// Read-only properties are skipped because loading could not set them back, and
				// [DoNotSerialize] ones because they start from their default on every run.
				if (property.IsReadOnly || property.Attributes[typeof(DoNotSerializeAttribute)] != null)
					continue;
					
				object element = property.GetValue(options);
				string rawData = null;
				// A null value, or one ConvertToString turns into null, writes no line, so loading
				// leaves that property at its default.
				if (element != null)
					rawData = PelroZoOptions.ConvertToString(element);

				if (rawData != null)
					writer.WriteLine(property.Name + "=" + rawData);
			}
		}
	}
	
	/// <summary>
	/// Marker read only by SerializeOptions.
	/// </summary>
	internal class DoNotSerializeAttribute : Attribute
	{
		public DoNotSerializeAttribute()
		{
		}
	}
}
