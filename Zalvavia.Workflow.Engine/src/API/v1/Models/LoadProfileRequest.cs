/*
 * Body for POST profiles; Profile and Culture are passed unchanged to the engine's LoadProfile.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class LoadProfileRequest
    {
        public string Profile { get; set; }
        public string Culture { get; set; }
    }
    
}
