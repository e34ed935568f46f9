/*
 * Contract for a named profile that can be serialized through ISerializable.
 */
using System.Runtime.Serialization;

namespace Zalvavia.Workflow.Extension.CVM.Categorization.Interfaces;

public interface IProfile : ISerializable
{
	public string Name { get; }
}
