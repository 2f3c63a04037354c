/*
 * Offline licensing: an action runs only when a signed licence file beside the application is
 * valid for this machine and the current time. Validate reads License.lic as Base64 of a JSON
 * envelope that holds the licence JSON and its RSA signature. It checks the SHA-256 signature with
 * the embedded public key, then checks role, machine code, date range and a stored last-seen time,
 * in that order. Any failure raises LicenseErrorOccurred with a type and a detail and returns
 * null, so the guarded action does not run. Machine codes are a hash of the hardware UUID or the
 * computer name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using EplotPlugin_Cad_Core.DataClass;
using EplotPlugin_Cad_Core.Interface;
using Newtonsoft.Json;

namespace EplotPlugin_Cad_Core.Common
{
    public enum LicenseErrorType
    {
        LicenseFileNotFound,
        LicenseContentEmpty,
        DecryptionFailed,
        JsonParseError,
        LicenseFormatError,
        MachineCodeMismatch,
        LicenseFuture,
        LicenseOld,
        SystemTimeManipulation,
        TimeRecordSaveFailed,
        RoleIdIllegal,
        ProhibitionOfflineRegistrationOperations
    }

    public class LicenseErrorEventArgs : EventArgs
    {
        public LicenseErrorEventArgs(LicenseErrorType errorType, string message)
        {
            ErrorType = errorType;
            Message = message;
        }

        public LicenseErrorType ErrorType { get; }
        public string Message { get; }
    }

    public class OfflineAuthorizationManager : IAuthorizationManager
    {
        // Public half only; the signing key is kept by the licence service and is not part of this code base.
        private const string PublicKeyXml =
            "<RSAKeyValue><Modulus>rNjFGyAcFVfwQPU4oFUr/qNwkIePP/zvo8a6HqgdJnj12+9W+eVOaihJP8j/gMZ5nAWar9ZQ//PrgA4mnonJvoGq/FZozFrSx7LopQY1iHJstW/QfWUyiojCkAWGo/5KXO0DUZols0GFF8OWHuS/Iq40+ydLI8hYCba9h37ch61kXAN/trDyZrsZzZ9VPtXcNYEgBmlPeHi3DbLZpLWUKIhe/9HQyx/US8S8+8Q47caIhhY1uIEgV8Ss3dpM8jqjnku5vxqo90WQNQWabT7Gg6iy2fHnIamZaHXgYEJrmPuVl/kaSlyTYPjp/P2NMpJLEi8RGh6bwC/PjorDmYRUmQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private static readonly string[] KnownRoles = { "User", "Vip", "Enterprise" };

        /// <summary>
        /// This event is the only channel for failure details; with no subscriber, every refusal is
        /// silent.
        /// </summary>
        public event EventHandler<LicenseErrorEventArgs> LicenseErrorOccurred;

        public void ExecuteOnlyUser(Action action, Enum_Type_FeatureKey featureKey)
        {
            LicenseInfo info = Validate();
            if (info == null)
            {
                return;
            }

            // Features are matched by exact enum name, for example "FK_Toobox"; a licence without
            // a Features list refuses every feature-gated action.
            if (info.Features == null || !info.Features.Contains(featureKey.ToString()))
            {
                Raise(LicenseErrorType.ProhibitionOfflineRegistrationOperations, "授权文件未包含功能 " + featureKey + "。");
                return;
            }

            action();
        }

        public void ExecuteAuthenticatedUser(Action action)
        {
            if (Validate() != null)
            {
                action();
            }
        }

        public static string GetMachineCode()
        {
            string source;
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT UUID FROM Win32_ComputerSystemProduct"))
                {
                    // Takes the first UUID the WMI query returns; any query error, or an empty
                    // value, falls back to the computer name below.
                    source = searcher.Get().Cast<ManagementObject>().Select(o => Convert.ToString(o["UUID"])).FirstOrDefault();
                }
            }
            catch (Exception)
            {
                source = null;
            }

            source = string.IsNullOrEmpty(source) ? Environment.MachineName : source;
            using (SHA256 sha = SHA256.Create())
            {
                // Keeps the first 16 of the 32 hash bytes as 32 uppercase hex digits without
                // dashes, so the code depends only on the source text.
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(source)), 0, 16).Replace("-", string.Empty);
            }
        }

        private LicenseInfo Validate()
        {
            string path = Path.Combine(Config.ApplicationPath, "License.lic");
            if (!File.Exists(path))
            {
                return Fail(LicenseErrorType.LicenseFileNotFound, path);
            }

            // Surrounding whitespace and line breaks are trimmed before the Base64 decode.
            string text = File.ReadAllText(path).Trim();
            if (text.Length == 0)
            {
                return Fail(LicenseErrorType.LicenseContentEmpty, path);
            }

            SignedLicense signed;
            try
            {
                signed = JsonConvert.DeserializeObject<SignedLicense>(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
            }
            catch (FormatException ex)
            {
                // Bad Base64 is reported as a format error, and bad JSON inside valid Base64 as a
                // parse error.
                return Fail(LicenseErrorType.LicenseFormatError, ex.Message);
            }
            catch (JsonException ex)
            {
                return Fail(LicenseErrorType.JsonParseError, ex.Message);
            }

            // signed is null when the decoded text is the JSON null literal, so this check also
            // covers that case.
            if (string.IsNullOrEmpty(signed?.Content) || string.IsNullOrEmpty(signed.Signature))
            {
                return Fail(LicenseErrorType.LicenseFormatError, "缺少授权内容或签名。");
            }

            // The signature covers the exact Content string, so the licence fields are parsed only
            // after it verifies; a mismatch is reported under DecryptionFailed.
            if (!VerifySignature(signed))
            {
                return Fail(LicenseErrorType.DecryptionFailed, "签名校验失败。");
            }

            LicenseInfo info;
            try
            {
                info = JsonConvert.DeserializeObject<LicenseInfo>(signed.Content);
            }
            catch (JsonException ex)
            {
                return Fail(LicenseErrorType.JsonParseError, ex.Message);
            }

            if (info == null)
            {
                return Fail(LicenseErrorType.JsonParseError, "授权内容为空。");
            }

            // A null or unlisted role fails, and so does a role in a different letter case,
            // because the comparison is case-sensitive.
            if (!KnownRoles.Contains(info.RoleId))
            {
                return Fail(LicenseErrorType.RoleIdIllegal, info.RoleId);
            }

            // Case is ignored here, so a lower-case machine code in the licence still matches.
            if (!string.Equals(info.MachineCode, GetMachineCode(), StringComparison.OrdinalIgnoreCase))
            {
                return Fail(LicenseErrorType.MachineCodeMismatch, info.MachineCode);
            }

            DateTime now = DateTime.UtcNow;
            // ToUniversalTime treats a date whose Kind is not Utc as local time before the
            // comparison.
            if (now < info.StartDate.ToUniversalTime())
            {
                return Fail(LicenseErrorType.LicenseFuture, info.StartDate.ToString("yyyy-MM-dd"));
            }

            if (now > info.EndDate.ToUniversalTime())
            {
                return Fail(LicenseErrorType.LicenseOld, info.EndDate.ToString("yyyy-MM-dd"));
            }

            // The clock check runs last, so the time record is updated only for a licence that
            // passed every other test.
            return CheckClock(now) ? info : null;
        }

        private static bool VerifySignature(SignedLicense signed)
        {
            try
            {
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKeyXml);
                    // Any exception, such as a malformed Base64 signature, makes verification fail
                    // instead of escaping.
                    return rsa.VerifyData(Encoding.UTF8.GetBytes(signed.Content), "SHA256", Convert.FromBase64String(signed.Signature));
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        // The last time seen is kept beside the licence; a clock earlier than it (beyond a small drift) means it was set back.
        private bool CheckClock(DateTime now)
        {
            string record = Path.Combine(Config.ApplicationPath, "License.time");
            // A missing or unparsable record leaves last at 0, so a first run always passes.
            long last = 0;
            if (File.Exists(record))
            {
                long.TryParse(File.ReadAllText(record).Trim(), out last);
            }

            // One hour of drift is tolerated: with last at 12:00, a clock reading of 11:30 passes
            // and 10:59 fails.
            if (now.Ticks < last - TimeSpan.TicksPerHour)
            {
                Raise(LicenseErrorType.SystemTimeManipulation, new DateTime(last, DateTimeKind.Utc).ToString("u"));
                return false;
            }

            try
            {
                // Stores the later of the two times, so the record never moves backward within the
                // tolerance.
                File.WriteAllText(record, Math.Max(now.Ticks, last).ToString());
            }
            catch (Exception ex)
            {
                // A failed write is reported, but the check still passes.
                Raise(LicenseErrorType.TimeRecordSaveFailed, ex.Message);
            }

            return true;
        }

        private LicenseInfo Fail(LicenseErrorType type, string message)
        {
            Raise(type, message);
            return null;
        }

        private void Raise(LicenseErrorType type, string message)
        {
            LicenseErrorOccurred?.Invoke(this, new LicenseErrorEventArgs(type, message));
        }

        private class SignedLicense
        {
            public string Content { get; set; }
            public string Signature { get; set; }
        }

        private class LicenseInfo
        {
            public string MachineCode { get; set; }
            public string RoleId { get; set; }
            public DateTime StartDate { get; set; }
            public DateTime EndDate { get; set; }
            public List<string> Features { get; set; }
        }
    }
}
