// Stand-in for the account web API (not available here): answers ADBAPI's POST calls on 127.0.0.1 from a data file.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

public static class Program
{
    private static JsonNode data;

    public static void Main(string[] args)
    {
        string port = "5080", file = Path.Combine(AppContext.BaseDirectory, "data.json");
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port")
                port = args[i + 1];
            else if (args[i] == "--data")
                file = args[i + 1];
        }
        data = JsonNode.Parse(File.ReadAllText(file));
        string url = "http://127.0.0.1:" + port + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        Say("listening on " + url);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            int status;
            JsonNode answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                (status, answer) = Answer(context.Request.Url.AbsolutePath.Trim('/'), JsonNode.Parse(body));
            }
            catch (Exception e)
            {
                (status, answer) = (400, new JsonObject { ["error"] = "Refused", ["message"] = e.Message });
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }

    private static (int, JsonNode) Answer(string call, JsonNode request)
    {
        string email = ((string)request["email"] ?? "").Trim().ToLowerInvariant();
        JsonNode account = data["accounts"].AsArray().FirstOrDefault(a => ((string)a["email"]).ToLowerInvariant() == email);
        switch (call)
        {
            case "departments":
                if (account != null)
                    return Error(409, "PrexistingEmail");
                JsonNode departments = data["departments"][email.Substring(email.IndexOf('@') + 1)];
                return (200, new JsonObject { ["departments"] = departments?.DeepClone() ?? new JsonArray() });
            case "login":
                if (account == null)
                    return Error(404, "UnknownEmail");
                if ((string)account["password"] != (string)request["password"])
                    return Error(401, "IncorrectPassword");
                if (!(bool)account["confirmed"])
                    return Error(403, "UnconfirmedEmail");
                JsonObject user = new JsonObject();
                foreach (string key in new[] { "email", "displayName", "role", "organization", "individual" })
                    user[key] = account[key].DeepClone();
                return (200, user);
            case "reset-password":
            case "confirmation-email":
                if (account == null)
                    return Error(404, "UnknownEmail");
                string subject = call == "reset-password" ? "Reset your password" : "Confirm your e-mail address";
                Say("mail to " + account["email"] + ": \"" + subject + "\", with a link to follow");
                return (200, new JsonObject { ["message"] = "Mail sent to " + account["email"] });
            case "product-license":
            case "product-access":
                Say(call + " refused: " + email + " " + request["product"]);
                return Error(403, "Refused");
        }
        return Error(404, "Refused");
    }

    private static (int, JsonNode) Error(int status, string error) => (status, new JsonObject { ["error"] = error });

    private static void Say(string line)
    {
        Console.WriteLine(line);
        Console.Out.Flush();
    }
}
