using System;
using System.Threading.Tasks;
using System.Text.Json.Nodes;
using Autodesk.AutoCAD.Runtime;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.MacroRecorder
{
    class LispCommandNode : CommandNode
    {
        public LispCommandNode() : base() { }
        public LispCommandNode(string lispCmd, int version, CommandFlags flags)
            : base(lispCmd, version, flags)
        {
            // Marked transparent when another command is active at recording time.
            m_isTransparent = !String.IsNullOrEmpty(Util.CurrentCommand());
        }

        public override string CommandNameDisplay
        {
            get
            {
                if (m_data == null) return ""; // skipped on playback
                else return m_data as string;
            }
        }

        /// <summary>
        /// The unique name is derived from the base global name on every read, and registration and
        /// removal both use it.
        /// </summary>
        public override string CommandNameGlobal
        {
            // this is the name we use to register w/ Utils, to avoid conflicts
            get
            {
                return Util.GetUniqueLispCommandName(base.CommandNameGlobal);
            }
        }

        public override string CommandNameLocal
        {
            // For Lisp, the global name is the name we *want* to use
            // base was using the ordinal unique name, which doesn't work once at the lisp level
            get
            {
                return CommandNameGlobal;
            }
        }

        public override void FromJsonNode(JsonNode jsonNode)
        {
            // overrides CommandNode
            base.FromJsonNode(jsonNode);
        }

        protected override void BagExchangeData(bool bSave)
        {
            base.BagExchangeData(bSave);
            // the lisp name is saved/restored via CommandNode's m_data
        }

        //
        // LispCommandNodes are a little odd in that they run a lisp command we recorded at initial 
        // recording time. The command is registered under a unique name for the duration of the playback.
        protected async override Task<InvokeStatus> InvokeAsyncImp()
        {
            InvokeStatus status = CheckCanInvoke();
            if (status != InvokeStatus.NoError)
                return status;

            // invoke command using user-level commands
            string lispName = this.CommandNameDisplay;
            // An empty name is thrown before the try, so it is not reported through the skippable
            // missing-lisp path.
            if (String.IsNullOrEmpty(lispName))
                throw new System.ArgumentOutOfRangeException("lispName", "Empty lisp name");
            // Set only after registration succeeds, so finally never removes a registration that
            // failed.
            bool registered = false;
            try
            {
                // The recorded name is bound as the C: function, so it must be defined in the
                // session at playback.
                Utils.RegisterLispCommand(this.CommandNameGlobal, "C:" + lispName);
                registered = true;
                return await base.InvokeAsyncImp();
            }
            catch
            {
                string message = LocalResources.MISSING_LISP + " " + lispName + "\n"; // in case we don't actually register C:lspName
                return ErrorHandler(ErrorType.Skippable, message, false, false);
            }
            finally
            {
                if (registered)
                {
                    // Passing null removes the temporary registration after the run, success or
                    // failure.
                    Utils.RegisterLispCommand(this.CommandNameGlobal, null);
                }
            }
        }
        
        public async override Task<PromptStatus> StartCommandAsync(String cmd)
        {
            int nOriginalCmdEcho = Convert.ToInt32(AcApp.GetSystemVariable("CMDECHO"));
            bool bCmdEchoWasTurnedOff = false;
            // Echo is silenced only when it was exactly 1 and no paused child exists, so paused
            // playback keeps its prompts visible.
            if (nOriginalCmdEcho == 1 && Util.FindPausedChild(this) == null)
            {
                AcApp.SetSystemVariable("CMDECHO", 0);
                bCmdEchoWasTurnedOff = true;
            }
            try
            {
                PromptStatus result = await base.StartCommandAsync(cmd);
                if (bCmdEchoWasTurnedOff)
                {
                    // With echo off the name would not show, so it is printed once after the
                    // command starts.
                    Util.print("\n" + this.CommandNameDisplay + "\n");
                }
                return result;
            }
            finally
            {
                // The original CMDECHO value is restored only if this method changed it, even if
                // starting the command throws.
                if (bCmdEchoWasTurnedOff)
                {
                    AcApp.SetSystemVariable("CMDECHO", nOriginalCmdEcho);
                }
            }
        }
    }
}
