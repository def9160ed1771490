/*
 * Base result object holding a status with detail and error text, a lazily created DataInfo for
 * model and texture payloads, and identifiers, file lists and QR code strings that individual
 * calls may fill. ResponseClothes and ResponseFriend extend it.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class Response : IDisposable
    {
        private DataInfo _DataInfo;

        public StatusCode Status { get; set; }
        public string StatusDetail { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Created on first read, so callers can write into DataInfo without checking for null.
        /// </summary>
        public DataInfo DataInfo
        {
            get
            {
                if (_DataInfo == null)
                {
                    _DataInfo = new DataInfo();
                }

                return _DataInfo;
            }
        }

        public string VrcFileName { get; set; }

        public string VrcId { get; set; }
        public string RelationId { get; set; }
        public List<VrcFileInfo> VrcFileList { get; set; }


        public string OfflineQrCode { get; set; }

        public string ServiceId { get; set; }

        public Condition AvatarCond { get; set; }

        /// <summary>
        /// The body is empty, so disposing releases nothing and leaves every property readable.
        /// </summary>
        public void Dispose()
        {
            
        }

        public string ShareQrCode { get; set; }
    }
}
