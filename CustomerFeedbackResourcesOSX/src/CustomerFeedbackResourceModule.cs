/*
 * Defines a resource module tied to the CustomerFeedback module id, setting its relative resource
 * path when constructed.
 */
using HPResourceInstance.Abstractions;

namespace CustomerFeedbackResources.OSX
{
    public class CustomerFeedbackResourceModule : ResourceModule
    {
        public CustomerFeedbackResourceModule() : base(ResourceModuleId.CustomerFeedback)
        {
            RelativePath = ".Localization.Resources";
        }
    }
}
