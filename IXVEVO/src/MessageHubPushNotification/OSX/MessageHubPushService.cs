/*
 * Implements the message hub push service for this platform with all three members throwing
 * NotSupportedException, so awaiting any returned task rethrows it.
 */
using IXVEVO.MessageHubPushNotification.Abstractions;

namespace IXVEVO.MessageHubPushNotification.OSX
{
    using System;
    using System.Threading.Tasks;

    public class MessageHubPushService : IMessageHubPushService
    {
        public async Task SubscribeToMessageHub()
        {
            throw new NotSupportedException();
        }

        public async Task UnsubscribeFromMessageHub()
        {
            throw new NotSupportedException();
        }

        public async Task<bool> Init()
        {
            throw new NotSupportedException();
        }
    }
}
