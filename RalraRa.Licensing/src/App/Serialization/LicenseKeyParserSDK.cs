/*
 * Checks a license text against a public key, the caller's machine identity and an expected major
 * version, and returns a status paired with the payload. Validate hands token parsing to
 * LicenseTokenCodec.ParseToken and returns that result unchanged if it is not valid. It then
 * parses the payload's machine list into an identity, compares it with the caller's identity, and
 * compares major versions, in that order. The first check that fails decides the status.
 */
namespace App.Serialization {
    public sealed record LicenseDetails(StatusCode LicenseType, int SeatCount, string CustomerName, System.Collections.Generic.IReadOnlyList<string> Modules) {
        public string OwnerName { get; init; }
        public string Reference { get; init; }
        public System.DateOnly? ExpiryDate { get; init; }
        public int? MaxUsers { get; init; }
        public ResultKind Status { get; init; }
        public System.DateTime? ActivatedAt { get; init; }
        public bool HasLicenseType => this.LicenseType != StatusCode.Option1;
        public bool IsLowTier => this.LicenseType is StatusCode.Option0 or StatusCode.Option1;
    }

    public sealed record LicenseResult(ResultKind Status, LicensePayload Payload) {
        /// <summary>
        /// Both conditions are needed, so a result made with Create(ResultKind.Option0) and no
        /// payload still counts as invalid.
        /// </summary>
        public bool IsValid => this.Status == ResultKind.Option0 && this.Payload is not null;
        public static LicenseResult Accepted(LicensePayload payload) {
            return new LicenseResult(ResultKind.Option0, payload);
        }

        public static LicenseResult Create(ResultKind status, LicensePayload payload = null) {
            return new LicenseResult(status, payload);
        }
    }

    public static class LicenseValidator {
        public static LicenseResult Validate(string licenseText, byte[] publicKey, LicenseIdentity identity, int majorVersion) {
            System.ArgumentNullException.ThrowIfNull(identity, global::Resources.StringTable.GetString73());
            LicenseResult result = LicenseTokenCodec.ParseToken(licenseText, publicKey);
            if (!result.IsValid) {
                return result;
            }
            LicensePayload payload = result.Payload;
            LicenseIdentity licensedIdentity;
            try {
                licensedIdentity = LicenseIdentity.Parse(payload.Machines);
            } catch (System.FormatException) {
                // A machine list that cannot be parsed yields Option1 with no payload, while the
                // later failures keep the payload for the caller.
                return LicenseResult.Create(ResultKind.Option1);
            }
            if (!identity.Matches(licensedIdentity)) {
                return LicenseResult.Create(ResultKind.Option3, payload);
            }
            // This is exact equality, so a license for major 3 gets Option4 both under major 4 and
            // under major 2.
            if (payload.MajorVersion != majorVersion) {
                return LicenseResult.Create(ResultKind.Option4, payload);
            }
            return result;
        }
    }
}
