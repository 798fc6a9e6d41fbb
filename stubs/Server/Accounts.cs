// Stand-in for the login API of the app's server, as PageLoginScript and TestGetThirdPartyInfo
// call it: form posts to /api/login (action login or verify) and /api/register, and
// GET /api/users/{id}/info?token=. Answers are APIResult JSON ({code, msg, data}) with HTTP 200;
// accounts and tokens are kept in memory, starting from the users in data/api/users.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace ContentServer
{
    public class Accounts
    {
        class User
        {
            public string user_id, identity_type, identifier, user_name, avatar, phone, email;
            public int gender;
        }

        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };

        readonly object gate = new object();
        readonly List<User> users = new List<User>();
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>(); // token -> user_id
        int nextId = 10001;

        public Accounts(string usersJson)
        {
            if (usersJson == null)
                return;
            foreach (JsonNode u in JsonNode.Parse(usersJson)["users"].AsArray())
            {
                User user = new User
                {
                    user_id = (string)u["user_id"], identity_type = (string)u["identity_type"],
                    identifier = (string)u["identifier"], user_name = (string)u["user_name"],
                    avatar = (string)u["avatar"], gender = (int)u["gender"], phone = (string)u["phone"],
                    email = (string)u["email"],
                };
                users.Add(user);
                if (u["token"] != null)
                    tokens[(string)u["token"]] = user.user_id;
                nextId = Math.Max(nextId, int.Parse(user.user_id) + 1);
            }
        }

        /// <summary>The JSON answer to an /api/ request, or null for a path the API doesn't have.</summary>
        public string Answer(HttpListenerRequest request, out int status)
        {
            status = 200;
            Dictionary<string, string> form = Fields(request);
            string path = request.Url.AbsolutePath;
            Match info = Regex.Match(path, "^/api/users/([^/]+)/info$");
            lock (gate)
            {
                if (request.HttpMethod == "POST" && path == "/api/login")
                {
                    if (Get(form, "action") == "login")
                        return Login(form);
                    if (Get(form, "action") == "verify")
                        return Verify(form);
                    status = 400;
                    return Result(400, "unknown action");
                }
                if (request.HttpMethod == "POST" && path == "/api/register")
                    return Register(form);
                if (request.HttpMethod == "GET" && info.Success)
                    return Info(info.Groups[1].Value, Get(form, "token"));
            }
            return null;
        }

        string Login(Dictionary<string, string> form)
        {
            User user = Find(Get(form, "identity_type"), Get(form, "identifier"));
            if (user == null)
                return Result(102, "请使用第三方信息注册");
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = user.user_id;
            return Result(0, "登录成功", new { user_id = user.user_id, token = token });
        }

        string Verify(Dictionary<string, string> form)
        {
            string owner;
            string token = Get(form, "token");
            if (!tokens.TryGetValue(token, out owner) || owner != Get(form, "user_id"))
                return Result(103, "token无效");
            return Result(0, "登录成功", new { user_id = owner, token = token });
        }

        string Register(Dictionary<string, string> form)
        {
            string type = Get(form, "identity_type"), identifier = Get(form, "identifier");
            if (type == "" || identifier == "" || Find(type, identifier) != null)
                return Result(201, "注册失败");
            // data is the client's JSON text: {"gender":1,"phone":"...","email":"..."}
            string extra = Get(form, "data");
            int gender;
            int.TryParse(Value(extra, "gender"), out gender);
            users.Add(new User
            {
                user_id = (nextId++).ToString(), identity_type = type, identifier = identifier,
                user_name = Get(form, "user_name"), avatar = Get(form, "avatar"), gender = gender,
                phone = Value(extra, "phone"), email = Value(extra, "email"),
            });
            return Result(0, "注册成功");
        }

        string Info(string userId, string token)
        {
            User user = users.Find(u => u.user_id == userId);
            if (user == null)
                return Result(301, "用户错误");
            string owner;
            if (!tokens.TryGetValue(token, out owner) || owner != userId)
                return Result(398, "token失效");
            return Result(0, "获取信息成功", new
            {
                avatar = user.avatar, email = user.email, gender = user.gender, phone = user.phone,
                user_id = user.user_id, user_name = user.user_name,
            });
        }

        User Find(string type, string identifier)
        {
            return identifier == "" ? null : users.Find(u => u.identity_type == type && u.identifier == identifier);
        }

        static string Result(int code, string msg, object data = null)
        {
            return JsonSerializer.Serialize(new { code = code, msg = msg, data = data }, Json);
        }

        static string Get(Dictionary<string, string> form, string name)
        {
            string value;
            return form.TryGetValue(name, out value) ? value : "";
        }

        static string Value(string text, string name)
        {
            Match m = Regex.Match(text, "\"" + name + "\"\\s*:\\s*\"?([^\",}]*)");
            return m.Success ? m.Groups[1].Value.Trim() : "";
        }

        // The query's fields and the body's, url-encoded (WWWForm) or multipart.
        static Dictionary<string, string> Fields(HttpListenerRequest request)
        {
            Dictionary<string, string> form = new Dictionary<string, string>();
            AddEncoded(form, request.Url.Query.TrimStart('?'));
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            Match boundary = Regex.Match(request.ContentType ?? "", "multipart/form-data.*boundary=\"?([^\";]+)");
            if (!boundary.Success)
            {
                AddEncoded(form, body);
                return form;
            }
            foreach (string part in body.Split("--" + boundary.Groups[1].Value))
            {
                Match field = Regex.Match(part, "name=\"([^\"]*)\"[^\\n]*\\n(?:[^\\r\\n]+\\r?\\n)*\\r?\\n(.*)\\r\\n$", RegexOptions.Singleline);
                if (field.Success)
                    form[field.Groups[1].Value] = field.Groups[2].Value;
            }
            return form;
        }

        static void AddEncoded(Dictionary<string, string> form, string text)
        {
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                form[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }
    }
}
