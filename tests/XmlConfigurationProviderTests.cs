/*
 * Tests XmlConfigurationProvider against a real configuration section. The section is read inside
 * a separate application domain built with its own configuration file. The tests also cover a
 * missing section and an assembly that cannot be found.
 */
using System;
using System.IO;
using System.Linq;
using TelnoRo.WebStack.Modules.Container.Configuration;
using TelnoRo.WebStack.Modules.Container.Module;
using Xunit;

namespace TelnoRo.WebStack.Modules.Container.Tests {
	public class XmlConfigurationProviderTests {
		/// <summary>
		/// Runs the check in an application domain whose configuration file holds the section, as
		/// Web.config does for an application.
		/// </summary>
		static void WithSection (string section, CrossAppDomainDelegate check)
		{
			var file = Path.GetTempFileName ();
			// Declares the section type as ContainerSection in the provider's namespace inside the
			// container assembly, then appends the given section body.
			File.WriteAllText (file, "<configuration><configSections><section name=\"ContainerSection\" type=\""
				+ typeof (XmlConfigurationProvider).Namespace + ".ContainerSection, TelnoRo.WebStack.Modules.Container\"/>"
				+ "</configSections>" + section + "</configuration>");
			// Keeping the same base directory lets the test and container assemblies load in the
			// new domain; the temp file becomes that domain's configuration.
			var domain = AppDomain.CreateDomain (file, null, new AppDomainSetup {
				ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = file });
			try {
				domain.DoCallBack (check);
			} finally {
				// Unloading the domain and deleting the file happen even when the check fails.
				AppDomain.Unload (domain);
				File.Delete (file);
			}
		}

		[Fact]
		public void ReadsTheTypesOfEveryListedAssemblyAndTheAutoDiscoverSwitch ()
		{
			// Listing one assembly twice still yields each type once.
			WithSection ("<ContainerSection autoDiscover=\"true\"><assemblies><add assembly=\"TelnoRo.WebStack.Modules.Container\"/>"
				+ "<add assembly=\"TelnoRo.WebStack.Modules.Container\"/></assemblies></ContainerSection>", () => {
				var configuration = new XmlConfigurationProvider ();
				var types = configuration.ActiveTypes.ToList ();
				Assert.Contains (typeof (ContainerModule), types);
				Assert.Equal (types.Count, types.Distinct ().Count ());
				Assert.True (configuration.AutoDiscover);
			});
		}

		[Fact]
		public void AnAssemblyThatCannotBeLoadedStopsBinding ()
		{
			WithSection ("<ContainerSection><assemblies><add assembly=\"No.Such.Assembly\"/></assemblies></ContainerSection>", () => {
				var configuration = new XmlConfigurationProvider ();
				// AutoDiscover reads as false when the attribute is absent, and the bad assembly
				// only fails once ActiveTypes is read.
				Assert.False (configuration.AutoDiscover);
				Assert.Throws<FileNotFoundException> (() => configuration.ActiveTypes);
			});
		}

		[Fact]
		public void AMissingSectionOrAnAssignmentThrows ()
		{
			// Runs in the test's own domain, whose configuration has no such section.
			var configuration = new XmlConfigurationProvider ();
			var error = Assert.Throws<InvalidOperationException> (() => configuration.ActiveTypes);
			Assert.Equal ("Configuration ContainerSection not found", error.Message);
			Assert.Throws<InvalidOperationException> (() => configuration.AutoDiscover);
			// Both properties can't be set through the provider; setting either one throws.
			Assert.Throws<NotSupportedException> (() => configuration.ActiveTypes = null);
			Assert.Throws<NotSupportedException> (() => configuration.AutoDiscover = true);
		}
	}
}
