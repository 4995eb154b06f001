// Replacement for the file-sharing server behind the client SDK (Dracoon.Sdk) and the branding
// service (Dracoon.Instabrand): a store on disk, one folder per server host, under the user's temp
// folder unless the environment variable MELNORIX_SERVER_DIR names another. Rooms and folders are
// directories under files/, uploaded files are files; node, share, token and attribute records are
// kept in store.json. What only a server administrator sets (server version, settings, defaults,
// password policies, encrypted rooms, the user and the key-pair password, branding) is read from
// settings.json in the same folder, which is written with plain defaults on first use (branding links
// on the server's own host).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Dracoon.Sdk.Error;
using Dracoon.Sdk.Model;
using Newtonsoft.Json;

namespace Dracoon.Sdk
{
    internal class StoreSettings
    {
        public string ServerVersion = "4.30.0";
        public long UserId = 1;
        public string UserName = "demo";
        public string FirstName = "Demo";
        public string LastName = "User";
        public string Title = "";
        public string Email = "demo@example.com";
        public string KeyPairPassword = "";
        public List<string> EncryptedRooms = new List<string>();
        public bool SharePasswordSmsEnabled = false;
        public bool CryptoEnabled = true;
        public int DownloadShareDefaultExpirationPeriodInDays = 14;
        public int UploadShareDefaultExpirationPeriodInDays = 14;
        public int FileUploadDefaultExpirationPeriodInDays = 14;
        public StorePasswordPolicy SharePasswordPolicy = new StorePasswordPolicy();
        public StorePasswordPolicy EncryptionPasswordPolicy = new StorePasswordPolicy();
        public StoreBranding Branding = new StoreBranding();
    }

    internal class StorePasswordPolicy
    {
        public int MinimumPasswordLength = 8;
        public List<PasswordCharacterSetType> CharacterSets = new List<PasswordCharacterSetType>();
        public bool RejectOwnUserInfo = false;
        public bool RejectKeyboardPatterns = false;
    }

    internal class StoreBranding
    {
        public DateTime ChangedAt = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        public string ProductName = "CloudVault";
        public string MainColor = "#FF2F2F2F";
        public string SupportUrl = "";
        public string ImprintUrl = "";
        public string PrivacyUrl = "";
    }

    internal class StoreNode
    {
        public long Id;
        public long? ParentId;
        public NodeType Type;
        public string Name;
        public bool IsFavorite;
        public DateTime CreatedAt;
        public DateTime UpdatedAt;
        public string UpdatedBy;
        public DateTime? ExpireAt;
        public Classification? Classification;
        public string Notes;
    }

    internal class StoreShare
    {
        public long ShareId;
        public long NodeId;
        public string Name;
        public string AccessKey;
        public long CreatedBy;
        public DateTime CreatedAt;
        public DateTime? ExpireAt;
        public string Notes;
        public bool IsProtected;
        public bool IsEncrypted;
        public List<string> SmsRecipients;
    }

    internal class StoreData
    {
        public long NextId = 1;
        public List<StoreNode> Nodes = new List<StoreNode>();
        public List<StoreShare> DownloadShares = new List<StoreShare>();
        public List<StoreShare> UploadShares = new List<StoreShare>();
        public Dictionary<string, string> Tokens = new Dictionary<string, string>();
        public List<string> UsedCodes = new List<string>();
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        public long HomeRoomId;
    }

    internal class Store
    {
        private static readonly Dictionary<string, object> Locks = new Dictionary<string, object>();
        private readonly string folder;
        private readonly string serverAddress;
        private readonly object storeLock;
        private StoreSettings cachedSettings;
        private DateTime cachedSettingsChanged;

        internal Store(Uri serverUri)
        {
            string root = Environment.GetEnvironmentVariable("MELNORIX_SERVER_DIR");
            if (string.IsNullOrEmpty(root))
            {
                root = Path.Combine(Path.GetTempPath(), "melnorix-server");
            }
            serverAddress = serverUri.GetLeftPart(UriPartial.Authority);
            folder = Path.Combine(root, serverUri.IsDefaultPort ? serverUri.Host : serverUri.Host + "_" + serverUri.Port);
            lock (Locks)
            {
                if (!Locks.TryGetValue(folder, out storeLock))
                {
                    storeLock = new object();
                    Locks.Add(folder, storeLock);
                }
            }
        }

        private string FilesFolder => Path.Combine(folder, "files");

        internal StoreSettings Settings
        {
            get
            {
                lock (storeLock)
                {
                    string path = Path.Combine(folder, "settings.json");
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(folder);
                        var defaults = new StoreSettings();
                        defaults.Branding.SupportUrl = serverAddress + "/support";
                        defaults.Branding.ImprintUrl = serverAddress + "/imprint";
                        defaults.Branding.PrivacyUrl = serverAddress + "/privacy";
                        File.WriteAllText(path, JsonConvert.SerializeObject(defaults, Formatting.Indented));
                    }
                    // Read again only when someone changed the file, not once per node answered.
                    DateTime changed = File.GetLastWriteTimeUtc(path);
                    if (cachedSettings == null || changed != cachedSettingsChanged)
                    {
                        cachedSettings = JsonConvert.DeserializeObject<StoreSettings>(File.ReadAllText(path));
                        cachedSettingsChanged = changed;
                    }
                    return cachedSettings;
                }
            }
        }

        /// <summary>Runs an action on the store's data and writes it back; one call at a time per store.</summary>
        internal T Update<T>(Func<StoreData, T> action)
        {
            lock (storeLock)
            {
                string path = Path.Combine(folder, "store.json");
                StoreData data = File.Exists(path) ? JsonConvert.DeserializeObject<StoreData>(File.ReadAllText(path)) : CreateStore();
                T result = action(data);
                File.WriteAllText(path, JsonConvert.SerializeObject(data, Formatting.Indented));
                return result;
            }
        }

        private StoreData CreateStore()
        {
            var data = new StoreData();
            StoreSettings settings = Settings;
            data.HomeRoomId = AddNode(data, null, NodeType.Room, settings.FirstName + " " + settings.LastName, settings.UserName).Id;
            return data;
        }

        internal static string RandomKey(int bytes)
        {
            var buffer = new byte[bytes];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(buffer);
            }
            return Convert.ToBase64String(buffer).Replace("+", "").Replace("/", "").Replace("=", "");
        }

        #region tokens
        internal void ExchangeCode(DracoonAuth auth)
        {
            Update(data =>
            {
                // Calls on several threads may share one sign-in; its code is exchanged once.
                if (auth.AccessToken != null)
                {
                    return true;
                }
                if (string.IsNullOrEmpty(auth.AuthorizationCode) || data.UsedCodes.Contains(auth.AuthorizationCode))
                {
                    throw new DracoonApiException(DracoonApiCode.AUTH_UNAUTHORIZED);
                }
                data.UsedCodes.Add(auth.AuthorizationCode);
                auth.AccessToken = RandomKey(24);
                auth.RefreshToken = RandomKey(24);
                data.Tokens[auth.AccessToken] = auth.RefreshToken;
                return true;
            });
        }

        /// <summary>
        /// An issued token is accepted for as long as store.json holds it, because no expiry is
        /// checked here, unlike the server's access tokens, which expire.
        /// </summary>
        internal bool KnowsToken(string accessToken) => accessToken != null && Update(data => data.Tokens.ContainsKey(accessToken));
        #endregion

        #region nodes
        internal StoreNode AddNode(StoreData data, long? parentId, NodeType type, string name, string updatedBy)
        {
            var node = new StoreNode
            {
                Id = data.NextId++,
                ParentId = parentId,
                Type = type,
                Name = name,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow,
                UpdatedBy = updatedBy
            };
            data.Nodes.Add(node);
            if (type != NodeType.File)
            {
                Directory.CreateDirectory(LocalPath(data, node));
            }
            return node;
        }

        internal StoreNode FindNode(StoreData data, long id)
        {
            StoreNode node = data.Nodes.FirstOrDefault(n => n.Id == id);
            if (node == null)
            {
                throw new DracoonApiException(DracoonApiCode.SERVER_NODE_NOT_FOUND);
            }
            return node;
        }

        /// <summary>A room or folder that can hold nodes; 0 or null is the top level.</summary>
        internal long? FindContainer(StoreData data, long? id)
        {
            if (id == null || id == 0) return null;
            StoreNode node = data.Nodes.FirstOrDefault(n => n.Id == id);
            if (node == null || node.Type == NodeType.File)
            {
                throw new DracoonApiException(DracoonApiCode.SERVER_FOLDER_NOT_FOUND);
            }
            return node.Id;
        }

        internal string ParentPath(StoreData data, StoreNode node)
        {
            string path = "/";
            for (long? id = node.ParentId; id != null;)
            {
                StoreNode parent = FindNode(data, id.Value);
                path = "/" + parent.Name + path;
                id = parent.ParentId;
            }
            return path;
        }

        internal string LocalPath(StoreData data, StoreNode node) =>
            Path.Combine(FilesFolder, (ParentPath(data, node) + node.Name).TrimStart('/').Replace('/', Path.DirectorySeparatorChar));

        internal bool IsEncrypted(StoreData data, StoreNode node)
        {
            List<string> encryptedRooms = Settings.EncryptedRooms;
            for (StoreNode current = node; current != null; current = current.ParentId == null ? null : FindNode(data, current.ParentId.Value))
            {
                if (current.Type == NodeType.Room && encryptedRooms.Contains(current.Name)) return true;
            }
            return false;
        }

        internal IEnumerable<StoreNode> Descendants(StoreData data, long? parentId)
        {
            foreach (StoreNode child in data.Nodes.Where(n => n.ParentId == parentId).ToList())
            {
                yield return child;
                foreach (StoreNode grandChild in Descendants(data, child.Id)) yield return grandChild;
            }
        }

        internal Node ToNode(StoreData data, StoreNode node)
        {
            StoreSettings settings = Settings;
            string localPath = LocalPath(data, node);
            // Every node reports full permissions and the settings user as its creator, where the
            // server gives the signed-in user's own rights and each node's actual creator.
            return new Node
            {
                Id = node.Id,
                Type = node.Type,
                ParentId = node.ParentId ?? 0,
                ParentPath = ParentPath(data, node),
                Name = node.Name,
                Extension = node.Type == NodeType.File ? Path.GetExtension(node.Name).TrimStart('.') : null,
                Size = node.Type == NodeType.File && File.Exists(localPath) ? new FileInfo(localPath).Length : 0,
                Classification = node.Classification,
                Notes = node.Notes,
                ExpireAt = node.ExpireAt,
                CreatedAt = node.CreatedAt,
                UpdatedAt = node.UpdatedAt,
                CreatedBy = new UserInfo { UserType = UserType.NORMAL, FirstName = settings.FirstName, LastName = settings.LastName },
                UpdatedBy = node.UpdatedBy == settings.UserName
                    ? new UserInfo { UserType = UserType.NORMAL, FirstName = settings.FirstName, LastName = settings.LastName }
                    : new UserInfo { UserType = UserType.EXTERNAL, FirstName = node.UpdatedBy, LastName = "" },
                HasInheritPermissions = node.Type != NodeType.Room,
                IsFavorite = node.IsFavorite,
                IsEncrypted = IsEncrypted(data, node),
                Permissions = new NodePermissions
                {
                    Manage = true, Read = true, Create = true, Change = true, Delete = true,
                    ManageDownloadShare = true, ManageUploadShare = true,
                    CanReadRecycleBin = true, CanRestoreRecycleBin = true, CanDeleteRecycleBin = true
                },
                CountFiles = data.Nodes.Count(n => n.ParentId == node.Id && n.Type == NodeType.File),
                CountFolders = data.Nodes.Count(n => n.ParentId == node.Id && n.Type == NodeType.Folder),
                CountRooms = data.Nodes.Count(n => n.ParentId == node.Id && n.Type == NodeType.Room),
                CountDownloadShares = data.DownloadShares.Count(s => s.NodeId == node.Id),
                CountUploadShares = data.UploadShares.Count(s => s.NodeId == node.Id)
            };
        }

        internal static NodeList Page(IEnumerable<Node> nodes, long? offset, long? limit)
        {
            List<Node> all = nodes.ToList();
            long skip = offset ?? 0;
            IEnumerable<Node> page = all.Skip((int)skip);
            if (limit.HasValue && limit.Value > 0) page = page.Take((int)limit.Value);
            return new NodeList { Items = page.ToList(), Offset = skip, Limit = limit ?? 0, Total = all.Count };
        }
        #endregion
    }
}
