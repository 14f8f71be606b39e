/*
 * Reads the ContainerSection from application configuration on every property read and turns it
 * into the type list and the auto-discover flag that ContainerModule consumes. Both property
 * setters throw, so configuration is the only source of these values.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Web.Configuration;

namespace TelnoRo.WebStack.Modules.Container.Configuration {
	class XmlConfigurationProvider : IConfigurationProvider {
		public IEnumerable<Type> ActiveTypes {
			get {
				var activeTypes = new List<Type> ();
				// A missing section fails with InvalidOperationException at the first read.
				var configurationSection = ConfigurationManager.GetSection("ContainerSection") as ContainerSection;
				if (configurationSection == null) {
					throw new InvalidOperationException ("Configuration ContainerSection not found");
				}
				foreach (AssemblyInfo assemblyInfo in configurationSection.Assemblies) {
					// The entry's string goes to Assembly.Load, so it names an assembly rather
					// than a file path; a failed load propagates out of the property.
					var assembly = Assembly.Load (assemblyInfo.Assembly);
					foreach (var type in assembly.GetTypes ()) {
						// Skips a type that was already collected, so an assembly listed twice
						// adds its types once.
						if (!activeTypes.Contains (type)) {
							activeTypes.Add (type);
						}
					}
				}
				return activeTypes;
			}
			set {
				throw new NotSupportedException ();
			}
		}

		public bool AutoDiscover {
			get {
				var configurationSection = ConfigurationManager.GetSection("ContainerSection") as ContainerSection;
				if (configurationSection == null) {
					throw new InvalidOperationException ("Configuration ContainerSection not found");
				}
				return configurationSection.AutoDiscover;
			}
			set {
				throw new NotSupportedException ();
			}
		}
	}


	class ContainerSection : ConfigurationSection {
		[ConfigurationProperty("assemblies")]
		public AssemblyCollection Assemblies {
			get { return this ["assemblies"] as AssemblyCollection; }
		}

		/// <summary>
		/// Without the attribute, auto-discovery is off and only scoped component types get bound.
		/// </summary>
		[ConfigurationProperty("autoDiscover", DefaultValue = false)]
		public bool AutoDiscover {
			get { return (bool) this ["autoDiscover"]; }
		}
	}
}
