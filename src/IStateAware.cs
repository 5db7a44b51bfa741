/*
 * Collects state providers named by type and uses them to fill a node's state list before a macro
 * runs. The attribute constructor skips types that do not implement IStateProvider and keeps one
 * shared instance per provider type in a static cache, so every attribute naming that type gets
 * the same object. Setup clears the node's state, then runs the providers in the order given.
 * MacroStateProvider adds version, sysvar, view and UCS items.
 */
using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.MacroRecorder
{
    public class StateProvidersAttribute : System.Attribute, IStateProvider
    {
        public enum ProviderFlag
        {
            eAppend,
            eOverride
        }

        private ProviderFlag m_flag = ProviderFlag.eAppend;
        public ProviderFlag Flag { get => m_flag; set => m_flag = value; }

        public List<IStateProvider> Providers { get => m_providers; }
        protected List<IStateProvider> m_providers = new List<IStateProvider>();

        public StateProvidersAttribute(Type[] providers) : base()
        {
            foreach (Type p in providers)
            {
                // Types that fail this check are dropped without any error.
                if (p.GetInterface("IStateProvider") != null)
                {
                    if (!m_allProviders.ContainsKey(p))
                    {
                        // The first public constructor returned by reflection is invoked with no
                        // arguments, so a provider type is expected to have a parameterless one.
                        m_allProviders[p] = p.GetConstructors()[0].Invoke(new object[] { }) as IStateProvider; 
                    }
                    m_providers.Add(m_allProviders[p]);
                }
            }
        }
        public bool Setup(IStateAware node)
        {
            // Clearing first stops items from an earlier setup from piling up.
            node.State.Clear();
            foreach(IStateProvider provider in m_providers)
            {
                // Stops at the first null or failing provider, and items added by earlier
                // providers stay in the state list.
                if (provider == null || !provider.Setup(node)) return false;
            }
            return true;
        }

        protected static Dictionary<Type, IStateProvider> m_allProviders = new Dictionary<Type, IStateProvider>();
    }

    public class DefaultStateProvider : IStateProvider
    {
        public DefaultStateProvider()
        {
        }

        public virtual bool Setup(IStateAware node)
        {
            // default provider doesn't do anything
            return true;
        }
    }

    public class MacroStateProvider : DefaultStateProvider
    {
        public override bool Setup(IStateAware node)
        {
            node.State.Add(new VersionState());


            // Keeps the current snap bits and ORs in 16384; for example, a current value of 35
            // gives 16419.
            node.State.Add(new SysvarState("OSMODE", (short)((short)(Application.GetSystemVariable("OSMODE")) | 16384), true));

            // macros are often sloppy with points so we ignore negative dynmodes
            node.State.Add(new SysvarState("DYNMODE", Util.GetNegativeDynmode(), true));

            // These three items are not forced, unlike the OSMODE and DYNMODE items above.
            node.State.Add(new SysvarState("TILEMODE", (short)1, false));

            node.State.Add(new SysvarState("INSUNITS", (short)1, false));
            node.State.Add(new SysvarState("CANNOSCALE", "1:1", false));

            // A null override with forced default.
            node.State.Add(new ViewState(null, true));
            node.State.Add(new UCSState(null));

            return true;
        }
    }
}
