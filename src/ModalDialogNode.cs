/*
 * Recorded node for a modal dialog, holding only its title, which is saved through bag exchange
 * together with the paused flag. CanAutomated is false, so Paused always reports true and its
 * setter ignores every assignment. Replay therefore always hands the dialog to the user.
 */
using Autodesk.AutoCAD.MacroRecorderMgd;

using System;

using AC = Autodesk.AutoCAD.ApplicationServices;
namespace Autodesk.AutoCAD.MacroRecorder
{
internal class ModalDialogNode : BaseNode, IModalDialogNode
{
    private string                                              m_title;

    public ModalDialogNode()
    {
    }

    public ModalDialogNode(string title)
    {
            // The title is an empty string when the dialog had no text.
            m_title                                 = title;
    }
    // IJsonSerializable
    public override void FromJsonNode(System.Text.Json.Nodes.JsonNode jsonNode)
    {
        base.FromJsonNode(jsonNode);
    }
    protected override void BagExchangeData(bool bSave)
    {
        base.BagExchangeData(bSave);
        BagExchangeDataHelper("m_title",                        ref m_title,                     bSave);
        // m_paused is stored even though the Paused getter ignores it while CanAutomated is false.
        BagExchangeDataHelper("m_paused",                       ref m_paused,                    bSave);
    }

    // IModalDialogNode
    public string Title
    {
        get { return m_title; }
    }

    public bool CanAutomated
    {
        get
        {
            return false;
        }
    }

    // IPausable
    private bool m_paused;

    public bool CanPause
    {
        get { return true; }
    }

    public bool Paused
    {
        // Reports a stored flag only for automatable dialogs; otherwise the node always counts as
        // paused.
        get { return CanAutomated ? m_paused : true; }
        set
        {
            // While the node is not automatable, assignments change nothing and raise no
            // node-modified event.
            if (CanAutomated == false)
            {
                return;
            }
            if (m_paused == value)
            {
                return;
            }
            if (value == true && CanPause == false)
            {
                throw new InvalidOperationException("Cannot pause");
            }
            m_paused                                           = value;
            FireNodeModified();
        }
    }
}
}
