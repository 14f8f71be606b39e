/*
 * Supplies the types ContainerModule scans for bindings, and whether unscoped types get bound.
 */
using System;
using System.Collections.Generic;

namespace TelnoRo.WebStack.Modules.Container.Configuration {
	public interface IConfigurationProvider  {
		IEnumerable<Type> ActiveTypes { get; set; }
		bool AutoDiscover { get; set; }
	}
}
