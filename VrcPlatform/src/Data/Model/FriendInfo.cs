/*
 * Holds one friend record as strings, with RequestId kept alongside the contact fields.
 */
using System;
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class FriendInfo
    {
        public string VrcId { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string UserGroup { get; set; }
        public string Remark { get; set; }
        public string CreateDateTime { get; set; }

        public string RequestId { get; set; }

        /// <summary>
        /// Joins seven fields with commas, in the order VrcId, Name, Email, Phone, Remark,
        /// CreateDateTime, RequestId; a null field becomes empty text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6}"
              , VrcId
              , Name
              , Email
              , Phone
              , Remark
              , CreateDateTime
              , RequestId);
        }

        /// <summary>
        /// Returns the same seven values in the same order as ToString, in a new array on each
        /// call.
        /// </summary>
        public String[] ToArray()
        {
            return new String[] { VrcId, Name, Email, Phone, Remark, CreateDateTime, RequestId };
        }
    }
}
