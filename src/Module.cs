/*
 * Loads the WPF resource dictionary from the AcMr assembly the first time Resources is read and
 * returns the same cached instance afterwards.
 */
using System;
using System.Reflection;
using System.Windows;

using AcWin = Autodesk.AutoCAD.Windows;
namespace Autodesk.AutoCAD.MacroRecorder
{
internal class Module
{
    private static ResourceDictionary                           m_resourceDictionary;
    internal static ResourceDictionary Resources
    {
        get
        {
            if (m_resourceDictionary == null)
                m_resourceDictionary = (ResourceDictionary)Application.LoadComponent(new Uri("/AcMr;component/Resources/Resources.xaml", UriKind.Relative));
            return m_resourceDictionary;
        }
    }
}
}
