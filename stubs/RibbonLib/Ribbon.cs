using System.Reflection;
using System.Xml;
using RibbonLib.Interop;

// Stands in for RibbonLib's Ribbon control (the Windows Ribbon; COM, not served): a command bar
// (ToolStrip) that shows each command the form creates, labelled from the ribbon markup. The markup is
// read from the entry assembly's resource ResourceName: Command elements with Id and LabelTitle
// attributes, as in Windows Ribbon markup.
namespace RibbonLib;

public class Ribbon : ToolStrip
{
    private readonly Dictionary<uint, string> _labels = new();
    private string _resourceName;
    private bool _minimized;

    public Ribbon()
    {
        Dock = DockStyle.Top;
        GripStyle = ToolStripGripStyle.Hidden;
        ImageScalingSize = new Size(16, 16);
    }

    public string ShortcutTableResourceName { get; set; }

    public string ResourceName
    {
        get => _resourceName;
        set
        {
            _resourceName = value;
            _labels.Clear();
            using var stream = string.IsNullOrEmpty(value) ? null : Assembly.GetEntryAssembly()?.GetManifestResourceStream(value);
            if (stream == null) return;
            var markup = new XmlDocument();
            markup.Load(stream);
            foreach (XmlElement command in markup.GetElementsByTagName("Command"))
            {
                if (uint.TryParse(command.GetAttribute("Id"), out var id))
                {
                    _labels[id] = command.GetAttribute("LabelTitle");
                }
            }
        }
    }

    /// <summary>A minimized ribbon hides its commands.</summary>
    public bool Minimized
    {
        get => _minimized;
        set
        {
            _minimized = value;
            foreach (ToolStripItem item in Items) item.Visible = !value;
        }
    }

    public IUIImage ConvertToUIImage(Bitmap bitmap) => new UIImage(bitmap);

    internal string GetLabel(uint commandId) => _labels.TryGetValue(commandId, out var label) ? label : commandId.ToString();

    internal void AddCommand(ToolStripItem item)
    {
        item.Visible = !_minimized;
        Items.Add(item);
    }

    private sealed record UIImage(Bitmap Bitmap) : IUIImage;
}
