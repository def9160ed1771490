/*
 * Extends Response with a friend list and a single friend record.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class ResponseFriend : Response
    {
        public List<FriendInfo> FriendList { get; set; }
        public FriendInfo FriendInfo { get; set; }
    }
}
