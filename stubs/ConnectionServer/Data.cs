// Stand-in connection server (Server.cs): the data of the servers behind it, which can't be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Messages;

namespace ConnectionServer
{
    /// <summary>
    /// What the servers behind the connection server keep: users with their password hashes,
    /// numbers, contacts and balances, the labels, the client settings and the Facebook tokens the
    /// sign-in service would accept. Loaded from the data file; changes stay in memory.
    /// </summary>
    public class Data
    {
        public List<User> Users { get; set; } = new List<User>();
        public List<Label> Labels { get; set; } = new List<Label>();
        public List<Tariff> Tariffs { get; set; } = new List<Tariff>();
        public List<Setting> ClientSettings { get; set; } = new List<Setting>();
        public List<FacebookToken> Facebook { get; set; } = new List<FacebookToken>();

        public static Data Load(string file)
        {
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            options.Converters.Add(new JsonStringEnumConverter());
            return JsonSerializer.Deserialize<Data>(File.ReadAllText(file), options);
        }

        /// <summary>
        /// User names are matched without regard to case, as the client's digest takes the name in
        /// lower case.
        /// </summary>
        public User User(string name)
        {
            return Users.Find(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class User
    {
        public string Name { get; set; }
        /// <summary>Lower-case hex MD5 of the password, as the client sends it.</summary>
        public string PasswordHash { get; set; }
        public string DisplayName { get; set; }
        public List<PhoneNumber> PhoneNumbers { get; set; } = new List<PhoneNumber>();
        /// <summary>The verification codes handed out and not yet used, by number.</summary>
        [JsonIgnore] public Dictionary<string, string> Codes { get; } = new Dictionary<string, string>();
        public string VoipIn { get; set; } = "";
        public int Country { get; set; }
        public uint WxxProduct { get; set; }
        public Options Options { get; set; } = new Options();
        public decimal Balance { get; set; }
        public string Currency { get; set; } = "EUR";
        public List<PhoneNumber> Contacts { get; set; } = new List<PhoneNumber>();
    }

    /// <summary>
    /// A number of the user's own (Name unused) or a contact's.
    /// </summary>
    public class PhoneNumber
    {
        public string Name { get; set; }
        public string Number { get; set; }
        public bool Verified { get; set; }
        public UserAccountMessage.VoipClientContact.EPhoneNrType Type { get; set; }
    }

    public class Options
    {
        public bool VoipCall { get; set; }
        public bool LocalAccess { get; set; }
        public bool Phone2Phone { get; set; }
        public bool Sms { get; set; }
        public bool CallerId { get; set; }
    }

    public class Label
    {
        public uint Product { get; set; }
        public uint Brand { get; set; }
        public uint WxxProduct { get; set; }
        public string Description { get; set; }
    }

    public class Setting
    {
        public string Key { get; set; }
        public ClientSettingsServerMessage.Setting.EValueType Type { get; set; }
        public string Value { get; set; }
    }

    public class FacebookToken
    {
        public string Token { get; set; }
        public string UserId { get; set; }
        public string User { get; set; }
    }
}
