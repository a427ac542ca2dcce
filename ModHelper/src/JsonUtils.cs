using System;
using System.IO;
using System.Linq;
using ModHelper.Interfaces;

namespace ModHelper
{
	public class JsonUtils
	{
		static Func<IJsonUtils> customGenerator;

		public static IJsonUtils Generate(IDebugLogger logger) {
			if(customGenerator == null) {
				// The marker file is looked up relative to the current working directory on every
				// call.
				var isDebug = File.Exists(".mod_json_debug");
				return new HelperJson(logger, isDebug);
			}

			return customGenerator();
		}

		// for set the generator json generator dynamically, e.g from different class library
		public static void RegisterCustomGenerator(Func<IJsonUtils> generator)
		{
			customGenerator = generator;
		}
	}
}
