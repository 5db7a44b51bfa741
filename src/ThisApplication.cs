/*
 * On load, touches the recorder services instance and reads the default for relative view changes;
 * on unload, has the macro manager update the registry.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
	public class ThisApplication : IExtensionApplication
	{
		[ModuleInitializer]
		internal static void InitializeModule()
		{
			// verify correct reference to acmgd
			if (typeof(INode) == null)
				Console.WriteLine("the type INode can't be null");
		}
		
		void IExtensionApplication.Initialize()
		{
			RecorderServices.Instance();
			// Read once at load, so each ViewNode created later by Initialize takes its relative
			// flag from this setting.
			ViewNode.SetDefaultViewChangeIsRelative();
		}

		void IExtensionApplication.Terminate()
		{
			(RecorderServices.Instance().Macros as MacroManager).UpdateRegistry();
		}
	}
}
