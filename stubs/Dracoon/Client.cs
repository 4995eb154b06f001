// Replacement for the file-sharing server's client SDK (Dracoon.Sdk): the client, its sign-in and
// the Nodes, Shares, Account and Server calls the add-in makes, each answered from the store on disk
// (Store.cs). The add-in finds these methods by reflection with their exact parameter types, so
// they are public instance methods. Sign-in is a plain stand-in: the authorization URL is already the
// callback with a fresh code, and any authorization code is accepted once and exchanged for tokens
// that the store issues; a client whose tokens the store doesn't know gets an auth error.
// Client-side encryption is not rebuilt: files are stored as they are.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using Dracoon.Sdk.Error;
using Dracoon.Sdk.Filter;
using Dracoon.Sdk.Model;
using Dracoon.Sdk.Sort;
using Attribute = Dracoon.Sdk.Model.Attribute;

namespace Dracoon.Sdk
{
    public interface ILog
    {
        void Debug(string tag, string message);
        void Debug(string tag, string message, Exception e);
        void Info(string tag, string message);
        void Info(string tag, string message, Exception e);
        void Warn(string tag, string message);
        void Warn(string tag, string message, Exception e);
        void Error(string tag, string message);
        void Error(string tag, string message, Exception e);
    }

    public class DracoonHttpConfig
    {
        /// <summary>
        /// All six settings are dropped in this stub, so retry, timeouts, proxy, user agent and
        /// chunk size change nothing; the SDK keeps them and applies them to its HTTP requests.
        /// </summary>
        public DracoonHttpConfig(bool retryEnabled, int connectionTimeout, int readWriteTimeout, IWebProxy webProxy, string userAgent, int chunkSize) { }
    }

    public class DracoonAuth
    {
        /// <summary>Sign-in with an authorization code from the OAuth callback.</summary>
        public DracoonAuth(string clientId, string clientSecret, string authorizationCode)
        {
            // The client ID and secret are not kept in this stub, so they play no part in sign-in;
            // the SDK's DracoonAuth holds them for the token requests it sends to the server.
            AuthorizationCode = authorizationCode;
        }

        /// <summary>Sign-in with tokens kept from an earlier session.</summary>
        public DracoonAuth(string clientId, string clientSecret, string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        internal string AuthorizationCode { get; }
        public string AccessToken { get; internal set; }
        public string RefreshToken { get; internal set; }
    }

    public static class OAuthHelper
    {
        /// <summary>
        /// No sign-in page is served: the user counts as signed in at once, so this is already the
        /// server's redirect to the callback, with a fresh authorization code and the given state.
        /// </summary>
        public static Uri CreateAuthorizationUrl(Uri serverUri, string clientId, string state, string userAgentInfo = null)
        {
            return new Uri(serverUri, "/oauth/callback?code=" + Store.RandomKey(24) + "&state=" + Uri.EscapeDataString(state));
        }

        public static string ExtractAuthorizationStateFromUri(Uri uri) => HttpUtility.ParseQueryString(uri.Query)["state"];

        public static string ExtractAuthorizationCodeFromUri(Uri uri) => HttpUtility.ParseQueryString(uri.Query)["code"];
    }

    public class DracoonClient
    {
        /// <summary>
        /// The logger and the HTTP config are ignored in this stub; the SDK writes its log through
        /// the given logger and uses the config for every request.
        /// </summary>
        public DracoonClient(Uri serverUri, DracoonAuth auth = null, string encryptionPassword = null, ILog logger = null, DracoonHttpConfig httpConfig = null)
        {
            if (serverUri == null || !serverUri.IsAbsoluteUri || (serverUri.Scheme != Uri.UriSchemeHttps && serverUri.Scheme != Uri.UriSchemeHttp))
            {
                throw new ArgumentException("The server URI must be an absolute http or https URI.", nameof(serverUri));
            }
            ServerUri = serverUri;
            Auth = auth;
            EncryptionPassword = encryptionPassword;
            Store = new Store(serverUri);
            Nodes = new DracoonNodes(this);
            Shares = new DracoonShares(this);
            Account = new DracoonAccount(this);
            Server = new DracoonServer(this);
        }

        public Uri ServerUri { get; }
        public DracoonAuth Auth { get; }
        public string EncryptionPassword { get; set; }
        public DracoonNodes Nodes { get; }
        public DracoonShares Shares { get; }
        public DracoonAccount Account { get; }
        public DracoonServer Server { get; }
        internal Store Store { get; }

        /// <summary>Exchanges a pending authorization code, then requires an access token the store knows.</summary>
        internal void Authorize()
        {
            if (Auth == null)
            {
                throw new DracoonApiException(DracoonApiCode.AUTH_UNAUTHORIZED);
            }
            if (Auth.AccessToken == null && Auth.AuthorizationCode != null)
            {
                Store.ExchangeCode(Auth);
            }
            if (!Store.KnowsToken(Auth.AccessToken))
            {
                throw new DracoonApiException(DracoonApiCode.AUTH_UNAUTHORIZED);
            }
        }

        /// <summary>Authorizes, then runs the action on the store's data.</summary>
        internal T Call<T>(Func<StoreData, T> action)
        {
            Authorize();
            return Store.Update(action);
        }
    }

    public class DracoonNodes
    {
        private readonly DracoonClient client;

        internal DracoonNodes(DracoonClient client)
        {
            this.client = client;
        }

        public NodeList GetNodes(long parentId, long? offset, long? limit, GetNodesFilter filter)
        {
            return client.Call(data =>
            {
                long? parent = client.Store.FindContainer(data, parentId);
                IEnumerable<StoreNode> children = data.Nodes.Where(n => n.ParentId == parent);
                if (filter != null)
                {
                    children = children.Where(n => filter.TypeFilters.All(f => f.Matches(n.Type)) && filter.NameFilters.All(f => f.MatchesName(n.Name)));
                }
                return Store.Page(children.OrderBy(n => n.Type).ThenBy(n => n.Name, StringComparer.OrdinalIgnoreCase).Select(n => client.Store.ToNode(data, n)), offset, limit);
            });
        }

        public Node GetNode(long nodeId) => client.Call(data => client.Store.ToNode(data, client.Store.FindNode(data, nodeId)));

        public NodeList SearchNodes(string searchString, long parentId, long offset, long limit, SearchNodesFilter filter, SearchNodesSort sort)
        {
            return client.Call(data =>
            {
                string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(searchString ?? "*").Replace("\\*", ".*") + "$";
                IEnumerable<StoreNode> found = client.Store.Descendants(data, client.Store.FindContainer(data, parentId))
                    .Where(n => System.Text.RegularExpressions.Regex.IsMatch(n.Name, pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase));
                if (filter != null)
                {
                    found = found.Where(n => filter.TypeFilters.All(f => f.Matches(n.Type)) && filter.FavoriteFilters.All(f => f.Matches(n.IsFavorite))
                        && filter.UpdatedByFilters.All(f => f.Matches(n.UpdatedBy)));
                }
                IEnumerable<Node> nodes = found.Select(n => client.Store.ToNode(data, n));
                return Store.Page(sort == null ? nodes : sort.Apply(nodes), offset, limit);
            });
        }

        public Node CreateFolder(CreateFolderRequest request) => CreateNode(request.ParentId, NodeType.Folder, request.Name, request.Notes);

        public Node CreateRoom(CreateRoomRequest request) => CreateNode(request.ParentId, NodeType.Room, request.Name, request.Notes);

        private Node CreateNode(long? parentId, NodeType type, string name, string notes)
        {
            string userName = client.Store.Settings.UserName;
            return client.Call(data =>
            {
                long? parent = client.Store.FindContainer(data, parentId);
                if (data.Nodes.Any(n => n.ParentId == parent && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)))
                {
                    throw new DracoonApiException(DracoonApiCode.SERVER_NODE_NAME_CONFLICT);
                }
                StoreNode node = client.Store.AddNode(data, parent, type, name, userName);
                node.Notes = notes;
                return client.Store.ToNode(data, node);
            });
        }

        /// <summary>
        /// Here fileSize is only passed on to the callback, and the stream is copied whole into a
        /// file on disk; the SDK sends the upload to the server in chunks of the configured chunk
        /// size.
        /// </summary>
        public Node UploadFile(string uploadId, FileUploadRequest request, Stream input, long fileSize, IFileUploadCallback callback)
        {
            string userName = client.Store.Settings.UserName;
            try
            {
                callback?.OnStarted(uploadId);
                StoreNode node = client.Call(data =>
                {
                    long? parent = client.Store.FindContainer(data, request.ParentId);
                    string name = request.Name;
                    StoreNode existing = data.Nodes.FirstOrDefault(n => n.ParentId == parent && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (existing != null && request.ResolutionStrategy == ResolutionStrategy.Fail)
                    {
                        throw new DracoonApiException(DracoonApiCode.SERVER_NODE_NAME_CONFLICT);
                    }
                    if (existing != null && request.ResolutionStrategy == ResolutionStrategy.AutoRename)
                    {
                        for (int i = 1; data.Nodes.Any(n => n.ParentId == parent && string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)); i++)
                        {
                            name = Path.GetFileNameWithoutExtension(request.Name) + " (" + i + ")" + Path.GetExtension(request.Name);
                        }
                        existing = null;
                    }
                    StoreNode file = existing ?? client.Store.AddNode(data, parent, NodeType.File, name, userName);
                    file.UpdatedAt = DateTime.UtcNow;
                    file.UpdatedBy = userName;
                    file.Classification = request.Classification;
                    file.Notes = request.Notes;
                    file.ExpireAt = request.ExpirationDate;
                    return file;
                });
                string path = client.Store.Update(data => client.Store.LocalPath(data, node));
                using (FileStream output = File.Create(path))
                {
                    var buffer = new byte[81920];
                    long sent = 0;
                    for (int read; (read = input.Read(buffer, 0, buffer.Length)) > 0;)
                    {
                        output.Write(buffer, 0, read);
                        sent += read;
                        callback?.OnRunning(uploadId, sent, fileSize);
                    }
                }
                Node result = client.Store.Update(data => client.Store.ToNode(data, client.Store.FindNode(data, node.Id)));
                callback?.OnFinished(uploadId, result);
                return result;
            }
            catch (DracoonException e)
            {
                callback?.OnFailed(uploadId, e);
                throw;
            }
            catch (IOException e)
            {
                var error = new DracoonFileIOException("The file could not be read or stored.", e);
                callback?.OnFailed(uploadId, error);
                throw error;
            }
        }

        /// <summary>Files are stored without client-side encryption, so no file key is ever missing.</summary>
        public void GenerateMissingFileKeys(long? nodeId, int limit)
        {
            client.Call(data => nodeId == null ? null : client.Store.FindNode(data, nodeId.Value));
        }
    }

    public class DracoonShares
    {
        private readonly DracoonClient client;

        internal DracoonShares(DracoonClient client)
        {
            this.client = client;
        }

        private static T ToShare<T>(StoreShare s) where T : Share, new() => new T
        {
            ShareId = s.ShareId, Name = s.Name, AccessKey = s.AccessKey, Notes = s.Notes,
            CreatedAt = s.CreatedAt, ExpireAt = s.ExpireAt, IsProtected = s.IsProtected
        };

        private static DownloadShare ToDownloadShare(StoreShare s)
        {
            DownloadShare share = ToShare<DownloadShare>(s);
            share.IsEncrypted = s.IsEncrypted;
            return share;
        }

        private static List<StoreShare> Select(List<StoreShare> shares, List<UserIdFilter> userFilters, List<NodeNameFilter> nameFilters, SharesSort sort, long? offset, long? limit, out long total)
        {
            IEnumerable<StoreShare> found = shares.Where(s => userFilters.All(f => f.Matches(s.CreatedBy)) && nameFilters.All(f => f.MatchesName(s.Name)));
            found = (sort ?? SharesSort.CreatedAt.Descending()).Apply(found).ToList();
            total = found.Count();
            found = found.Skip((int)(offset ?? 0));
            return (limit.HasValue && limit.Value > 0 ? found.Take((int)limit.Value) : found).ToList();
        }

        public DownloadShareList GetDownloadShares(long? offset, long? limit, GetDownloadSharesFilter filter, SharesSort sort)
        {
            return client.Call(data =>
            {
                List<StoreShare> page = Select(data.DownloadShares, filter?.UserIdFilters ?? new List<UserIdFilter>(), new List<NodeNameFilter>(), sort, offset, limit, out long total);
                return new DownloadShareList { Items = page.Select(ToDownloadShare).ToList(), Offset = offset ?? 0, Limit = limit ?? 0, Total = total };
            });
        }

        public UploadShareList GetUploadShares(long? offset, long? limit, GetUploadSharesFilter filter, SharesSort sort)
        {
            return client.Call(data =>
            {
                List<StoreShare> page = Select(data.UploadShares, filter?.UserIdFilters ?? new List<UserIdFilter>(), filter?.NameFilters ?? new List<NodeNameFilter>(), sort, offset, limit, out long total);
                return new UploadShareList { Items = page.Select(ToShare<UploadShare>).ToList(), Offset = offset ?? 0, Limit = limit ?? 0, Total = total };
            });
        }

        private StoreShare AddShare(StoreData data, List<StoreShare> shares, StoreNode node, string name, string notes, DateTime? expiration, string password, List<string> smsRecipients)
        {
            var share = new StoreShare
            {
                ShareId = data.NextId++,
                NodeId = node.Id,
                Name = name ?? node.Name,
                AccessKey = Store.RandomKey(18),
                CreatedBy = client.Store.Settings.UserId,
                CreatedAt = DateTime.UtcNow,
                ExpireAt = expiration,
                Notes = notes,
                IsProtected = !string.IsNullOrEmpty(password),
                IsEncrypted = client.Store.IsEncrypted(data, node),
                SmsRecipients = smsRecipients
            };
            shares.Add(share);
            return share;
        }

        public DownloadShare CreateDownloadShare(CreateDownloadShareRequest request)
        {
            return client.Call(data =>
            {
                StoreNode node = client.Store.FindNode(data, request.NodeId);
                string password = client.Store.IsEncrypted(data, node) ? request.EncryptionPassword : request.AccessPassword;
                return ToDownloadShare(AddShare(data, data.DownloadShares, node, null, request.Notes, request.Expiration, password, request.SmsRecipients));
            });
        }

        public UploadShare CreateUploadShare(CreateUploadShareRequest request)
        {
            return client.Call(data =>
            {
                StoreNode target = client.Store.FindNode(data, client.Store.FindContainer(data, request.NodeId) ?? 0);
                return ToShare<UploadShare>(AddShare(data, data.UploadShares, target, request.Name, request.Notes, request.Expiration, request.AccessPassword, request.SmsRecipients));
            });
        }

        public void DeleteDownloadShare(long shareId) => client.Call(data => Remove(data.DownloadShares, shareId));

        public void DeleteUploadShare(long shareId) => client.Call(data => Remove(data.UploadShares, shareId));

        private static bool Remove(List<StoreShare> shares, long shareId)
        {
            if (shares.RemoveAll(s => s.ShareId == shareId) == 0)
            {
                throw new DracoonApiException(DracoonApiCode.SERVER_SHARE_NOT_FOUND);
            }
            return true;
        }
    }

    public class DracoonAccount
    {
        private readonly DracoonClient client;

        internal DracoonAccount(DracoonClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Only checks that the store knows the access token; the SDK asks the server whether the
        /// token is still valid.
        /// </summary>
        public void ValidateTokenValidity() => client.Authorize();

        public UserAccount GetUserAccount()
        {
            StoreSettings settings = client.Store.Settings;
            long homeRoomId = client.Call(data => data.HomeRoomId);
            return new UserAccount
            {
                Id = settings.UserId, HomeRoomId = homeRoomId, UserName = settings.UserName, FirstName = settings.FirstName,
                LastName = settings.LastName, Title = settings.Title, Email = settings.Email
            };
        }

        /// <summary>
        /// The algorithm argument is ignored in this stub, which compares the client's encryption
        /// password with a password from the store's settings; the SDK fetches the user's key pair
        /// for that algorithm and checks whether the password opens its private key.
        /// </summary>
        public bool CheckUserKeyPairPassword(UserKeyPairAlgorithm algorithm)
        {
            client.Authorize();
            string keyPairPassword = client.Store.Settings.KeyPairPassword;
            return !string.IsNullOrEmpty(keyPairPassword) && keyPairPassword == client.EncryptionPassword;
        }

        /// <summary>A user has a key pair when the store's settings give it a password.</summary>
        public List<UserKeyPairAlgorithm> GetUserKeyPairAlgorithms()
        {
            client.Authorize();
            return string.IsNullOrEmpty(client.Store.Settings.KeyPairPassword) ? new List<UserKeyPairAlgorithm>() : new List<UserKeyPairAlgorithm> { UserKeyPairAlgorithm.RSA4096 };
        }

        /// <summary>
        /// AvatarUuid is the user name in this stub, and the avatar never counts as custom; the SDK
        /// returns the UUID and flag the server reports for the user's avatar.
        /// </summary>
        public AvatarInfo GetAvatarInfo()
        {
            client.Authorize();
            return new AvatarInfo { AvatarUuid = client.Store.Settings.UserName, IsCustomAvatar = false };
        }

        /// <summary>A blank placeholder image.</summary>
        public Image GetAvatar()
        {
            // The SDK downloads the user's avatar image from the server instead.
            client.Authorize();
            return new Bitmap(64, 64);
        }

        public Attribute GetUserProfileAttribute(string attributeKey)
        {
            return client.Call(data =>
            {
                if (!data.Attributes.TryGetValue(attributeKey, out string value))
                {
                    throw new DracoonApiException(DracoonApiCode.SERVER_ATTRIBUTE_NOT_FOUND);
                }
                return new Attribute { Key = attributeKey, Value = value };
            });
        }

        public void AddOrUpdateUserProfileAttributes(List<Attribute> attributes)
        {
            client.Call(data =>
            {
                foreach (Attribute attribute in attributes)
                {
                    data.Attributes[attribute.Key] = attribute.Value;
                }
                return true;
            });
        }
    }

    public class DracoonServer
    {
        private readonly DracoonClient client;

        internal DracoonServer(DracoonClient client)
        {
            this.client = client;
            ServerSettings = new DracoonServerSettings(client);
            ServerPolicies = new DracoonServerPolicies(client);
        }

        public DracoonServerSettings ServerSettings { get; }
        public DracoonServerPolicies ServerPolicies { get; }

        /// <summary>Answered without sign-in, as the add-in probes a server with it before login.</summary>
        public string GetVersion() => client.Store.Settings.ServerVersion;
    }

    public class DracoonServerSettings
    {
        private readonly DracoonClient client;

        internal DracoonServerSettings(DracoonClient client)
        {
            this.client = client;
        }

        public ServerGeneralSettings GetGeneral()
        {
            client.Authorize();
            StoreSettings settings = client.Store.Settings;
            return new ServerGeneralSettings { SharePasswordSmsEnabled = settings.SharePasswordSmsEnabled, CryptoEnabled = settings.CryptoEnabled };
        }

        public ServerDefaultSettings GetDefault()
        {
            client.Authorize();
            StoreSettings settings = client.Store.Settings;
            return new ServerDefaultSettings
            {
                DownloadShareDefaultExpirationPeriodInDays = settings.DownloadShareDefaultExpirationPeriodInDays,
                UploadShareDefaultExpirationPeriodInDays = settings.UploadShareDefaultExpirationPeriodInDays,
                FileUploadDefaultExpirationPeriodInDays = settings.FileUploadDefaultExpirationPeriodInDays
            };
        }

        public ServerInfrastructureSettings GetInfrastructure()
        {
            client.Authorize();
            // Every field is left at its default in this stub; the SDK reads the infrastructure
            // settings from the server.
            return new ServerInfrastructureSettings();
        }
    }

    public class DracoonServerPolicies
    {
        private readonly DracoonClient client;

        internal DracoonServerPolicies(DracoonClient client)
        {
            this.client = client;
        }

        private T ToPolicies<T>(StorePasswordPolicy policy) where T : PasswordPolicies, new()
        {
            client.Authorize();
            return new T
            {
                MinimumPasswordLength = policy.MinimumPasswordLength,
                CharacterPolicies = new CharacterPolicies { PredefinedCharacterSets = policy.CharacterSets.Select(t => new PasswordCharacterSet { Type = t }).ToList() },
                RejectOwnUserInfo = policy.RejectOwnUserInfo,
                RejectKeyboardPatterns = policy.RejectKeyboardPatterns
            };
        }

        public PasswordSharePolicies GetSharesPasswordPolicies() => ToPolicies<PasswordSharePolicies>(client.Store.Settings.SharePasswordPolicy);

        public PasswordEncryptionPolicies GetEncryptionPasswordPolicies() => ToPolicies<PasswordEncryptionPolicies>(client.Store.Settings.EncryptionPasswordPolicy);
    }
}
