/*
 * Declares the delegate signature for events whose handlers receive a sender and
 * PropertySpecEventArgs.
 */
namespace Zalvavia.eValidator.Workstation
{
    public delegate void PropertySpecEventHandler(object sender, PropertySpecEventArgs e);
}
