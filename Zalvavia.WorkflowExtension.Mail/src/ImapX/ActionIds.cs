using System;

namespace Zalvavia.Workflow.Extension.Mail.ImapX;

/// <summary>
/// Ids for the actions of this extensions.
/// </summary>
public static class ActionIds
{
    /// <summary>
    /// The id for the <see cref="DeleteMessagesAction"/>.
    /// </summary>
    public static readonly Guid DeleteMessages = new Guid("{A3504756-3073-4972-958B-495632C2B4F0}");

    /// <summary>
    /// The id for the <see cref="GetMessageAction"/>.
    /// </summary>
    public static readonly Guid GetMessage = new Guid("{B8BBACCA-AD09-4A0A-9F17-0E1F08507C40}");

    /// <summary>
    /// The id for the <see cref="GetMessagesAction"/>.
    /// </summary>
    public static readonly Guid GetMessages = new Guid("{70A1DA80-B37F-40F6-8650-C7122F5A39ED}");
}
