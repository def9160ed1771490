/*
 * Keeps a local store of avatar records for each category, with one JSON file per category, and
 * mirrors it in memory as a list of AvatarUser entries, each with its AvatarInfo list. GetInstance
 * hands out one shared object per category. Initialize must run next: it creates the directory and
 * the file and loads them, and the lookup, put, update and clear methods depend on that. Every
 * change is written back by rewriting the whole file. The clear methods also delete the files
 * named by VrcFileName in the removed entries. Public lookups by entry scan from the end, so the
 * most recently appended match wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using SimpleJSON;
using Vrc.Platform.Management.Model;

namespace Vrc.Platform.Management
{
    public class DataFactory
    {
        /// <summary>
        /// The category is added as a prefix, so category "F" gives the file name
        /// "F-datafactorystorage.json" inside the storage directory.
        /// </summary>
        private const string ManagementFileName = "datafactorystorage.json";

        /// <summary>
        /// In-memory copy of the file. It is null until Initialize succeeds, and the put and update
        /// methods test for exactly that.
        /// </summary>
        private List<AvatarUser> _avatarDatas;
        /// <summary>
        /// The directory used to resolve VrcFileName values when deleting files; it stays empty
        /// until Initialize finishes.
        /// </summary>
        private string _localStorage = "";
        private string _managementFilePath = "";
        /// <summary>
        /// Set only at the end of a successful Initialize. A call that threw can be repeated, but
        /// calls made after a success are ignored, even with a different directory.
        /// </summary>
        private bool IsInitialized;

        /// <summary>
        /// One lazily created instance for each accepted category letter.
        /// </summary>
        private static DataFactory mInstance_F;
        private static DataFactory mInstance_A;
        private static DataFactory mInstance_C;
        private static DataFactory mInstance_E;

        /// <summary>
        /// Set once by GetInstance right after construction and used only to name the storage file.
        /// </summary>
        private string _category = "";

        /// <summary>
        /// Private, so instances come only from GetInstance.
        /// </summary>
        private DataFactory()
        {
        }

        /// <summary>
        /// Accepts exactly "F", "A", "C" and "E", case-sensitive; any other value, including null,
        /// returns null instead of throwing. The first call for a category creates its object, and
        /// later calls return that same object, so all callers share its data and initialization
        /// state.
        /// </summary>
        public static DataFactory GetInstance(string category)
        {
            if (category == "F")
            {
                if (mInstance_F == null)
                {
                    mInstance_F = new DataFactory();
                    mInstance_F._category = category;
                }

                return mInstance_F;
            }
            else if (category == "A")
            {
                if (mInstance_A == null)
                {
                    mInstance_A = new DataFactory();
                    mInstance_A._category = category;
                }

                return mInstance_A;
            }
            else if (category == "C")
            {
                if (mInstance_C == null)
                {
                    mInstance_C = new DataFactory();
                    mInstance_C._category = category;
                }

                return mInstance_C;

            }
            else if (category == "E")
            {
                if (mInstance_E == null)
                {
                    mInstance_E = new DataFactory();
                    mInstance_E._category = category;
                }

                return mInstance_E;
            }

            return null;
        }

        public void Initialize(string localStorage)
        {
            // Repeat calls return at once and keep the first directory and data.
            if (IsInitialized == true) return;

            if (String.IsNullOrEmpty(localStorage) == true)
            {
                throw new DirectoryNotFoundException("LOCAL_STORAGE_NOT_FOUND");
            }

            // Any failure below, from file access or from parsing, is rethrown as
            // LOCAL_STORAGE_PERMISSION_DENIED with the original exception as the inner exception.
            try
            {
                if (Directory.Exists(localStorage) == false)
                    Directory.CreateDirectory(localStorage);

                _managementFilePath = Path.Combine(localStorage, _category + "-" + ManagementFileName);
                // A new store starts as an empty JSON array, so the parse below always has an
                // array to read.
                if (File.Exists(_managementFilePath) == false)
                    File.WriteAllText(_managementFilePath, "[]", Encoding.UTF8);

                // Each array element is read with the same keys that Save writes, so a file
                // written by Save loads back field for field.
                JSONNode data = JSONNode.Parse(File.ReadAllText(_managementFilePath, Encoding.UTF8));

                // Rebuilt from scratch on every successful load.
                _avatarDatas = new List<AvatarUser>();
                JSONArray array = data.AsArray;
                for (int i = 0; i < array.Count; i++)
                {
                    AvatarUser avatarUser = new AvatarUser();
                    JSONNode userNode = array[i];

                    avatarUser.UserId = userNode["UserId"].Value;
                    avatarUser.Password = userNode["Password"].Value;
                    avatarUser.VrcId = userNode["VrcId"].Value;
                    avatarUser.UpdateDt = userNode["UpdateDt"].Value;

                    avatarUser.AvatarList = new List<AvatarInfo>();

                    JSONArray aList = userNode["AvatarList"].AsArray;
                    for (int j = 0; j < aList.Count; j++)
                    {
                        AvatarInfo info = new AvatarInfo();

                        info.ServiceId = aList[j]["ServiceId"].Value;
                        info.Gender = aList[j]["Gender"].Value;
                        info.Clothes = aList[j]["Clothes"].Value;
                        info.Body = aList[j]["Body"].Value;
                        info.Motion = aList[j]["Motion"].Value;
                        info.RelationId = aList[j]["RelationId"].Value;
                        info.VrcFileName = aList[j]["VrcFileName"].Value;
                        info.UpdateDt = aList[j]["UpdateDt"].Value;
                        info.OfflineQrCode = aList[j]["OfflineQrCode"].Value;

                        avatarUser.AvatarList.Add(info);
                    }

                    _avatarDatas.Add(avatarUser);
                }
            }
            catch (System.Exception e)
            {
                throw new Exception("LOCAL_STORAGE_PERMISSION_DENIED", e);
            }

            // Assigned only after loading succeeds, so a failed call leaves the object
            // uninitialized.
            _localStorage = localStorage;


            IsInitialized = true;
        }

        /// <summary>
        /// Linear search that returns the first user whose UserId matches exactly (ordinal,
        /// case-sensitive), or null. It must follow Initialize, because _avatarDatas is null before
        /// that.
        /// </summary>
        public AvatarUser GetAvatarUser(string userId)
        {
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (avatarUser.UserId.Equals(userId))
                {
                    return avatarUser;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the matched user's own list, not a copy. Changes made to it show up in later
        /// lookups but reach the file only when another method calls Save.
        /// </summary>
        public List<AvatarInfo> GetAvatarList(string vrcId)
        {
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (avatarUser.VrcId.Equals(vrcId))
                {
                    return avatarUser.AvatarList;
                }
            }

            return null;
        }

        //------------------------------------------------------------------
        // return the latest avatar info including [ONLINE || LOCAL] type in service id
        //------------------------------------------------------------------
        public AvatarInfo GetLatestAvatar(string vrcId, string serviceId)
        {
            // Only the first user with the VrcId is examined; the break ends the search even if a
            // later user has the same VrcId.
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (avatarUser.VrcId.Equals(vrcId))
                {
                    List<AvatarInfo> aList = avatarUser.AvatarList;
                    // Scanning from the end returns the most recently appended entry. For example,
                    // with entries for services X, Y and X in that order, the third entry is
                    // returned for X.
                    for (int j = aList.Count - 1; j >= 0; j--)
                    {
                        if (aList[j].ServiceId.Equals(serviceId))
                        {
                            return aList[j];
                        }
                    }

                    break;
                }
            }

            return null;
        }

        //------------------------------------------------------------------
        // return the latest avatar info by avatar conditions
        //------------------------------------------------------------------
        public AvatarInfo GetAvatarByCondition(string vrcId, string gender, string clothes, string body)
        {
            // All three values must match exactly. Entries made by UpdateAvatarInfoTryon and
            // offline entries from PutVrcId store empty Gender and Body, so they match only when
            // empty strings are passed.
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (avatarUser.VrcId.Equals(vrcId))
                {
                    List<AvatarInfo> aList = avatarUser.AvatarList;
                    for (int j = aList.Count - 1; j >= 0; j--)
                    {
                        if (aList[j].Gender.Equals(gender)
                            && aList[j].Clothes.Equals(clothes)
                            && aList[j].Body.Equals(body))
                        {
                            return aList[j];
                        }
                    }

                    break;
                }
            }

            return null;
        }

        //------------------------------------------------------------------
        // return the latest avatar info by relation id [OFFLINE]
        //------------------------------------------------------------------
        public AvatarInfo GetAvatarByRelationId(string vrcId, string relationId)
        {
            // If PutVrcId adds an offline entry twice with the same RelationId, two entries exist,
            // and this backward scan returns the later one.
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (avatarUser.VrcId.Equals(vrcId))
                {
                    List<AvatarInfo> aList = avatarUser.AvatarList;
                    for (int j = aList.Count - 1; j >= 0; j--)
                    {
                        if (aList[j].RelationId.Equals(relationId))
                        {
                            return aList[j];
                        }
                    }

                    break;
                }
            }

            return null;
        }

        //------------------------------------------------------------------
        // save a vrcid
        //------------------------------------------------------------------
        public void PutVrcId(string userId, string password, string vrcId, string relationId = "", string offlineQrCode = "")
        {
            // Throws until Initialize has loaded data.
            if (_avatarDatas == null)
            {
                throw new System.Exception("DATAFACTORY_NOT_INITIALIZE");
            }

            // Users are keyed by UserId here. An existing user keeps its stored password and VrcId
            // even when different values are passed.
            AvatarUser avatarUser = FromUserId(_avatarDatas, userId);
            if (avatarUser == null)
            {
                avatarUser = new AvatarUser();
                avatarUser.UserId = userId;
                avatarUser.Password = password;
                avatarUser.VrcId = vrcId;
                // Local time as a 14-digit yyyyMMddHHmmss string.
                avatarUser.UpdateDt = DateTime.Now.ToString("yyyyMMddHHmmss");

                avatarUser.AvatarList = new List<AvatarInfo>();

                _avatarDatas.Add(avatarUser);

                //offline
                if (!string.IsNullOrEmpty(offlineQrCode))
                {
                    // Offline entries are marked by ServiceId "OFFLINE" and carry only RelationId
                    // and the QR code. Their VrcFileName stays empty, so the clear methods delete
                    // no file for them.
                    AvatarInfo avatarInfo = new AvatarInfo();
                    avatarInfo.RelationId = relationId;
                    avatarInfo.OfflineQrCode = offlineQrCode;

                    avatarInfo.Body = "";
                    avatarInfo.Gender = "";
                    avatarInfo.Clothes = "";
                    avatarInfo.Motion = "";

                    avatarInfo.ServiceId = "OFFLINE";
                    avatarInfo.VrcFileName = "";
                    avatarInfo.UpdateDt = "";

                    avatarUser.AvatarList.Add(avatarInfo);
                }

                // A new user is saved even when no offline entry was added.
                Save();
            }
            else
            {
                // For an existing user nothing is saved unless an offline code is given. Each such
                // call appends a new entry without checking for an existing RelationId.
                if (!string.IsNullOrEmpty(offlineQrCode))
                {
                    AvatarInfo avatarInfo = new AvatarInfo();
                    avatarInfo.RelationId = relationId;
                    avatarInfo.OfflineQrCode = offlineQrCode;

                    avatarInfo.Body = "";
                    avatarInfo.Gender = "";
                    avatarInfo.Clothes = "";
                    avatarInfo.Motion = "";

                    avatarInfo.ServiceId = "OFFLINE";
                    avatarInfo.VrcFileName = "";
                    avatarInfo.UpdateDt = "";

                    avatarUser.AvatarList.Add(avatarInfo);

                    Save();
                }
            }
        }

        //------------------------------------------------------------------
        // save a avatar info
        //------------------------------------------------------------------
        public void PutAvatarInfo(string vrcId, string gender, string clothes, string body, string relationId, string serviceId, string offlineQrCode = "")
        {
            // Checks run in this order: initialized, user found by VrcId, relationId non-empty.
            // Each failure throws a plain Exception whose message names the cause.
            if (_avatarDatas == null)
            {
                throw new System.Exception("DATAFACTORY_NOT_INITIALIZE");
            }

            AvatarUser avatarUser = FromVrcId(_avatarDatas, vrcId);
            if (avatarUser == null)
                throw new System.Exception("VRCID_NOT_EXISTS");

            if (String.IsNullOrEmpty(relationId))
                throw new System.Exception("RELATIONID_NOT_VALID");

            // Insert or update by RelationId, matching the first such entry from the start of the
            // list.
            AvatarInfo avatarInfo = FromRelationId(avatarUser.AvatarList, relationId);
            if (avatarInfo == null)
            {
                avatarInfo = new AvatarInfo();
                avatarInfo.Gender = gender;
                avatarInfo.Clothes = clothes;
                avatarInfo.Body = body;
                avatarInfo.Motion = "";
                avatarInfo.RelationId = relationId;
                avatarInfo.ServiceId = serviceId;
                // Only a new entry gets a timestamp and an empty VrcFileName; the update branch
                // below keeps both.
                avatarInfo.UpdateDt = DateTime.Now.ToString("yyyyMMddHHmmss");
                avatarInfo.VrcFileName = "";
                avatarInfo.OfflineQrCode = offlineQrCode;

                avatarUser.AvatarList.Add(avatarInfo);
            }
            else
            {
                // On update, Motion is reset to empty and OfflineQrCode is overwritten, so leaving
                // offlineQrCode out clears a stored code.
                avatarInfo.Gender = gender;
                avatarInfo.Clothes = clothes;
                avatarInfo.Body = body;
                avatarInfo.Motion = "";
                avatarInfo.RelationId = relationId;
                avatarInfo.ServiceId = serviceId;

                avatarInfo.OfflineQrCode = offlineQrCode;
            }


            Save();
        }

        //------------------------------------------------------------------
        // update avatar info
        //------------------------------------------------------------------
        public void UpdateAvatarInfo(string vrcId, string relationId, string serviceId, string vrcFileName, string gender, string clothes, string body, string updateDt)
        {
            if (_avatarDatas == null)
            {
                throw new System.Exception("DATAFACTORY_NOT_INITIALIZE");
            }

            // Unlike PutAvatarInfo, an unknown VrcId creates a new user with empty UserId,
            // Password and UpdateDt. That user can then be found by VrcId, or by UserId only if an
            // empty string is looked up.
            AvatarUser avatarUser = FromVrcId(_avatarDatas, vrcId);
            if (avatarUser == null)
            {
                avatarUser = new AvatarUser();
                avatarUser.UserId = "";
                avatarUser.Password = "";
                avatarUser.UpdateDt = "";
                avatarUser.VrcId = vrcId;
                avatarUser.AvatarList = new List<AvatarInfo>();
                AvatarInfo avatarInfo = new AvatarInfo();
                avatarInfo.Gender = gender;
                avatarInfo.Clothes = clothes;
                avatarInfo.Body = body;
                avatarInfo.Motion = "";
                avatarInfo.RelationId = relationId;
                avatarInfo.ServiceId = serviceId;
                avatarInfo.UpdateDt = updateDt;
                avatarInfo.VrcFileName = vrcFileName;
                avatarInfo.OfflineQrCode = "";

                avatarUser.AvatarList.Add(avatarInfo);

                _avatarDatas.Add(avatarUser);

                Save();

                return;
            }
            
            // For an existing entry only VrcFileName and UpdateDt change, and the gender, clothes,
            // body and serviceId arguments are ignored. updateDt is stored as passed rather than
            // generated here.
            AvatarInfo info = FromRelationId(avatarUser.AvatarList, relationId);
            if (info == null)
            {
                AvatarInfo avatarInfo = new AvatarInfo();
                avatarInfo.Gender = gender;
                avatarInfo.Clothes = clothes;
                avatarInfo.Body = body;
                avatarInfo.Motion = "";
                avatarInfo.RelationId = relationId;
                avatarInfo.ServiceId = serviceId;
                avatarInfo.UpdateDt = updateDt;
                avatarInfo.VrcFileName = vrcFileName;
                avatarInfo.OfflineQrCode = "";

                avatarUser.AvatarList.Add(avatarInfo);
            }
            else
            {
                info.VrcFileName = vrcFileName;
                info.UpdateDt = updateDt;
            }

            Save();
        }

        //------------------------------------------------------------------
        // update avatar info (when try-on clothes)
        //------------------------------------------------------------------
        public void UpdateAvatarInfoTryon(string vrcId, string relationId, string serviceId, 
            string vrcFileName, string clothesId, string motionId, string updateDt)
        {
            if (_avatarDatas == null)
            {
                throw new System.Exception("DATAFACTORY_NOT_INITIALIZE");
            }

            // Same flow as UpdateAvatarInfo, except that new entries store clothesId as Clothes
            // and motionId as Motion, with Gender and Body left empty.
            AvatarUser avatarUser = FromVrcId(_avatarDatas, vrcId);
            if (avatarUser == null)
            {
                avatarUser = new AvatarUser();
                avatarUser.UserId = "";
                avatarUser.Password = "";
                avatarUser.UpdateDt = "";
                avatarUser.VrcId = vrcId;
                avatarUser.AvatarList = new List<AvatarInfo>();
                AvatarInfo avatarInfo = new AvatarInfo();
                avatarInfo.Gender = "";
                avatarInfo.Body = "";
                avatarInfo.Clothes = clothesId;
                avatarInfo.Motion = motionId;
                avatarInfo.RelationId = relationId;
                avatarInfo.ServiceId = serviceId;
                avatarInfo.UpdateDt = updateDt;
                avatarInfo.VrcFileName = vrcFileName;
                avatarInfo.OfflineQrCode = "";

                avatarUser.AvatarList.Add(avatarInfo);

                _avatarDatas.Add(avatarUser);

                Save();

                return;
            }

            AvatarInfo info = FromRelationId(avatarUser.AvatarList, relationId);
            if (info == null)
            {
                AvatarInfo avatarInfo = new AvatarInfo();
                avatarInfo.Gender = "";
                avatarInfo.Body = "";
                avatarInfo.Clothes = clothesId;
                avatarInfo.Motion = motionId;
                avatarInfo.RelationId = relationId;
                avatarInfo.ServiceId = serviceId;
                avatarInfo.UpdateDt = updateDt;
                avatarInfo.VrcFileName = vrcFileName;
                avatarInfo.OfflineQrCode = "";

                avatarUser.AvatarList.Add(avatarInfo);
            }
            else
            {
                // An existing entry keeps its Clothes and Motion; only the file name and timestamp
                // are replaced.
                info.VrcFileName = vrcFileName;
                info.UpdateDt = updateDt;
            }

            Save();
        }

        //------------------------------------------------------------------
        // clear information
        //------------------------------------------------------------------
        public void ClearAll()
        {
            // File names are read from the entries before the list is cleared, because the list is
            // the only record of which files in the storage directory belong to this store.
            if (_avatarDatas != null)
            {
                for (int i = 0; i < _avatarDatas.Count; i++)
                {
                    List<AvatarInfo> aList = _avatarDatas[i].AvatarList;
                    for (int j = 0; j < aList.Count; j++)
                    {
                        if (String.IsNullOrEmpty(aList[j].VrcFileName) == false)
                        {
                            File.Delete(Path.Combine(_localStorage, aList[j].VrcFileName));
                        }
                    }
                }

                _avatarDatas.Clear();
            }
            
            // Writes the empty array directly rather than through Save, so no initialization check
            // runs here.
            File.WriteAllText(_managementFilePath, "[]", Encoding.UTF8);
        }

        /// <summary>
        /// Removes the first user with a matching, non-empty VrcId, along with every file named by
        /// its entries; nothing is saved when no user matches.
        /// </summary>
        public void Clear(string vrcId)
        {
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (!string.IsNullOrEmpty(vrcId) && avatarUser.VrcId.Equals(vrcId))
                {
                    List<AvatarInfo> aList = avatarUser.AvatarList;
                    for (int j = 0; j < aList.Count; j++)
                    {
                        if (String.IsNullOrEmpty(aList[j].VrcFileName) == false)
                            File.Delete(Path.Combine(_localStorage, aList[j].VrcFileName));
                    }

                    // Returning right after RemoveAt means the shifted indices are never visited.
                    _avatarDatas.RemoveAt(i);

                    Save();
                    return;
                }
            }
        }

        public void ClearAllAvatar(string vrcId)
        {
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (!string.IsNullOrEmpty(vrcId) && avatarUser.VrcId.Equals(vrcId))
                {
                    List<AvatarInfo> aList = avatarUser.AvatarList;
                    for (int j = 0; j < aList.Count; j++)
                    {
                        if (String.IsNullOrEmpty(aList[j].VrcFileName) == false)
                            File.Delete(Path.Combine(_localStorage, aList[j].VrcFileName));
                    }
                    
                    // Keeps the user record but swaps in a new empty list, so a list obtained
                    // earlier from GetAvatarList still holds the old entries.
                    avatarUser.AvatarList = new List<AvatarInfo>();

                    Save();
                    return;
                }
            }
        }

        /// <summary>
        /// Removes only the first entry whose RelationId matches, under the first user whose VrcId
        /// matches. An empty vrcId or relationId matches nothing, and then nothing is saved.
        /// </summary>
        public void ClearAvatar(string vrcId, string relationId)
        {
            for (int i = 0; i < _avatarDatas.Count; i++)
            {
                AvatarUser avatarUser = _avatarDatas[i];

                if (!string.IsNullOrEmpty(vrcId) && avatarUser.VrcId.Equals(vrcId))
                {
                    List<AvatarInfo> aList = avatarUser.AvatarList;
                    for (int j = 0; j < aList.Count; j++)
                    {
                        if(!string.IsNullOrEmpty(relationId) && aList[j].RelationId.Equals(relationId))
                        {
                            if (String.IsNullOrEmpty(aList[j].VrcFileName) == false)
                                File.Delete(Path.Combine(_localStorage, aList[j].VrcFileName));
                            // Removing inside the forward loop causes no skipped entry, because
                            // the method returns immediately afterwards.
                            aList.RemoveAt(j);
                            
                            Save();
                            return;
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Serializes the whole in-memory list and overwrites the file, so after it returns the
        /// file mirrors memory. Key names must stay the same as those read in Initialize.
        /// </summary>
        private void Save()
        {
            if (_avatarDatas == null)
            {
                throw new System.Exception("DATAFACTORY_NOT_INITIALIZE");
            }

            JSONNode root = JSONNode.Parse("[]");

            foreach (AvatarUser avatarUser in _avatarDatas)
            {
                JSONNode counselor = JSONNode.Parse("{}");

                counselor.Add("UserId", avatarUser.UserId);
                counselor.Add("Password", avatarUser.Password);
                counselor.Add("UpdateDt", avatarUser.UpdateDt);
                counselor.Add("VrcId", avatarUser.VrcId);

                // Each user's entries are appended in list order, which keeps the order that the
                // backward-scanning lookups rely on.
                counselor.Add("AvatarList", JSONNode.Parse("[]"));
                foreach (AvatarInfo avatarInfo in avatarUser.AvatarList)
                {
                    JSONNode avatar = JSONNode.Parse("{}");
                    avatar.Add("ServiceId", avatarInfo.ServiceId);
                    avatar.Add("Gender", avatarInfo.Gender);
                    avatar.Add("Clothes", avatarInfo.Clothes);
                    avatar.Add("Motion", avatarInfo.Motion);
                    avatar.Add("Body", avatarInfo.Body);
                    avatar.Add("RelationId", avatarInfo.RelationId);
                    avatar.Add("VrcFileName", avatarInfo.VrcFileName);
                    avatar.Add("UpdateDt", avatarInfo.UpdateDt);
                    avatar.Add("OfflineQrCode", avatarInfo.OfflineQrCode);

                    counselor["AvatarList"].Add(avatar);
                }

                root.Add(counselor);
            }

            string contents = root.ToString();

            File.WriteAllText(_managementFilePath, contents, Encoding.UTF8);
        }

        /// <summary>
        /// The private finders return the first exact (ordinal, case-sensitive) match in list
        /// order, or null. FromRelationId therefore picks the oldest matching entry, while the
        /// public lookups pick the newest.
        /// </summary>
        private AvatarUser FromUserId(List<AvatarUser> datas, string userId)
        {
            for (int i = 0; i < datas.Count; i++)
            {
                AvatarUser avatarUser = datas[i];

                if (avatarUser.UserId.Equals(userId))
                {
                    return avatarUser;
                }
            }

            return null;
        }

        private AvatarUser FromVrcId(List<AvatarUser> datas, string vrcId)
        {
            for (int i = 0; i < datas.Count; i++)
            {
                AvatarUser avatarUser = datas[i];

                if (avatarUser.VrcId.Equals(vrcId))
                {
                    return avatarUser;
                }
            }

            return null;
        }

        private AvatarInfo FromRelationId(List<AvatarInfo> datas, string relationId)
        {
            for (int i = 0; i < datas.Count; i++)
            {
                AvatarInfo avatarInfo = datas[i];

                if (avatarInfo.RelationId.Equals(relationId))
                {
                    return avatarInfo;
                }
            }

            return null;
        }

    }
}
