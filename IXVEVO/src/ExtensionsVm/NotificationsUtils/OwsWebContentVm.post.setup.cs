/*
 * Holds one message subtype's attention target, unread count and payload list; the constructor
 * calls Clear, so a new instance starts at zero unread with an empty, non-null list.
 */
using System.Collections.Generic;

using IXVEVO.ExtensionViewModels.CommonUi;
using IXVEVO.Jarvis.SwaggerSvcs.Atlas;

namespace IXVEVO.ExtensionsVm.NotificationsUtils
{
    public class MessageInfo
    {
        public string SubTypeName { get; private set; }
        public AttentionTarget Target { get; private set; }
        public int Unread { get; internal set; }
        public List<Payload> Messages { get; internal set; }

        public MessageInfo(string subTypeName, AttentionTarget target)
        {
            SubTypeName = subTypeName;
            Target = target;
            Clear();
        }

        /// <summary>
        /// Assigns a new list rather than emptying the old one, so a reference taken earlier keeps
        /// its payloads.
        /// </summary>
        public void Clear()
        {
            Unread = 0;
            Messages = new List<Payload>();
        }
    }
}
