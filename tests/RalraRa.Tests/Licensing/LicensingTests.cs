/*
 * Checks licence handling end to end with tokens made here. A token is the JSON of a
 * LicensePayload and its Ed25519 signature from a random per-instance key, each in Base64Url,
 * joined by a dot. The validator test passes the matching public key straight to LicenseValidator.
 * The other tests hand tokens to LicenceService, where the test key is refused. Each test has its
 * own temporary directory and a settable clock. Service() builds a fresh LicenceService over both,
 * so a new instance reads what earlier ones wrote, and moving the clock drives trial timing
 * without waiting.
 */
using System.Buffers.Text;
using System.Text.Json;
using App.Serialization;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Security;
using RalraRa.Licensing;

namespace RalraRa.Tests.Licensing;

public sealed class LicensingTests : IDisposable
{
    private const string Machine = "0123ABCD-4567EF01-89ABCDEF-00112233";
    private readonly Ed25519PrivateKeyParameters _testKey = new(new SecureRandom());
    private readonly string _dir = Directory.CreateTempSubdirectory("lic").FullName;
    private readonly Clock _clock = new() { Now = new DateTimeOffset(2025, 3, 1, 9, 0, 0, TimeSpan.Zero) };

    public void Dispose() => Directory.Delete(_dir, true);

    private static LicensePayload Payload(string machine, int major = 1) => new()
    {
        LicenseId = "L-1", CustomerName = "Customer", Machines = [machine],
        IssueDate = new DateOnly(2025, 1, 1), MajorVersion = major, Modules = [Modules.Designer],
    };

    private string Sign(LicensePayload payload)
    {
        var json = JsonSerializer.SerializeToUtf8Bytes(payload);
        var signer = new Ed25519Signer();
        signer.Init(true, _testKey);
        signer.BlockUpdate(json, 0, json.Length);
        // The signature covers the exact serialized bytes, so changing any payload text while
        // keeping the second part breaks verification.
        return Base64Url.EncodeToString(json) + "." + Base64Url.EncodeToString(signer.GenerateSignature());
    }

    private LicenceService Service() => new(_dir, 1, _clock);

    [Fact]
    public void Validate_GivesEachFaultItsOwnResult()
    {
        var key = _testKey.GeneratePublicKey().GetEncoded();
        // The identity is parsed from the lowercased machine string while the token holds the
        // uppercase form, so the valid case below also shows that the match ignores letter case.
        var here = LicenseIdentity.Parse([Machine.ToLowerInvariant()]);
        var token = Sign(Payload(Machine));
        ResultKind Check(string text, LicenseIdentity? id = null, int major = 1) =>
            LicenseValidator.Validate(text, key, id ?? here, major).Status;

        // Leading spaces and a trailing newline are tolerated.
        var valid = LicenseValidator.Validate("  " + token + "\n", key, here, 1);
        Assert.True(valid.IsValid);
        Assert.Equal("Customer", valid.Payload.CustomerName);

        var parts = token.Split('.');
        var otherPayload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(Payload(Machine) with { CustomerName = "Other" }));
        // The payload is re-encoded with CustomerName changed but keeps the original signature, so
        // it parses and fails only on the signature.
        Assert.Equal(ResultKind.Option2, Check(otherPayload + "." + parts[1]));
        // A 64-byte signature of the right length but the wrong content gets the same Option2 as a
        // tampered payload.
        Assert.Equal(ResultKind.Option2, Check(parts[0] + "." + Base64Url.EncodeToString(new byte[64])));
        Assert.Equal(ResultKind.Option3, Check(token, LicenseIdentity.Parse(["FFFFFFFF-FFFFFFFF-FFFFFFFF-FFFFFFFF"])));
        Assert.Equal(ResultKind.Option4, Check(token, major: 2));
        // The cases are empty text, no dot, the payload alone, a third segment and undecodable
        // Base64. The last is a correctly signed payload whose machine entry is no parsable
        // identity, and all of them give Option1.
        Assert.All(new[] { "", "not a licence", parts[0], token + ".x", "%%." + parts[1], Sign(Payload("no id")) },
            text => Assert.Equal(ResultKind.Option1, Check(text)));
        Assert.Throws<FormatException>(() => LicenseIdentity.Parse([]));
    }

    [Fact]
    public void ProgramKey_RejectsTestKeyLicence_AndWritingStaysBlocked()
    {
        var service = Service();
        // An existing database with no licence file reports NoLicence instead of starting a trial.
        Assert.Equal(LicenceReason.NoLicence, new ActivationAttempt(service, databaseExisted: true).Evaluate().Reason);

        // The token is signed for this very machine, yet the service refuses it with Failure, so
        // the test key is not accepted.
        var outcome = service.ApplyFileContent(Sign(Payload(service.GetMachineId())));
        Assert.False(outcome.IsSuccess);
        Assert.Equal(LicenceActivationError.Failure, outcome.Problem);
        Assert.Equal(LicenceActivationError.NotALicence, service.ApplyFileContent("garbage").Problem);
        Assert.False(File.Exists(Path.Combine(_dir, LicenceService.LicenceFileName)));
        Assert.False(service.CanWrite || service.CanExport || service.CanOptimise);

        // The same token put in place by hand is refused at start too.
        File.WriteAllText(Path.Combine(_dir, LicenceService.LicenceFileName), Sign(Payload(service.GetMachineId())));
        // A fresh service reads the hand-placed file at start and reports Invalid with the same
        // Failure.
        var status = Service().Evaluate(startTrial: false);
        Assert.Equal((LicenceReason.Invalid, LicenceActivationError.Failure), (status.Reason, status.Problem));
        Assert.False(status.IsValid());
    }

    [Fact]
    public void FreshInstall_RunsTrialUntilItEnds_ThenRefuses()
    {
        var service = Service();
        var start = new ActivationAttempt(service, databaseExisted: false).Evaluate();
        Assert.True(start.IsTrial());
        Assert.True(service.CanWrite && service.CanExport && service.CanOptimise);
        Assert.Equal(_clock.Now + LicenceService.TrialLength, start.TrialEnds);

        // One minute before the end, a new service that reads the stored trial still reports a
        // trial.
        _clock.Now += LicenceService.TrialLength - TimeSpan.FromMinutes(1);
        Assert.True(Service().Evaluate(startTrial: false).IsTrial());

        // At exactly TrialLength, the first instance turns to TrialExpired without a new Evaluate
        // call, so its reason and capabilities follow the clock.
        _clock.Now += TimeSpan.FromMinutes(1);
        Assert.Equal(LicenceReason.TrialExpired, service.Reason);
        Assert.False(service.CanWrite || service.CanExport || service.CanOptimise);
        Assert.False(service.Current.IsTrial());

        // A deleted record does not bring the trial back while the database exists.
        File.Delete(Path.Combine(_dir, LicenceService.TrialFileName));
        Assert.Equal(LicenceReason.NoLicence, new ActivationAttempt(Service(), databaseExisted: true).Evaluate().Reason);
    }

    [Fact]
    public void ClockSetBack_DuringTrial_IsCaught()
    {
        new ActivationAttempt(Service(), databaseExisted: false).Evaluate();
        _clock.Now += TimeSpan.FromDays(10);
        Service().Evaluate(startTrial: false);

        // Day 5 is earlier than the day 10 already seen, so ClockSetBack blocks writing until the
        // clock returns to day 10.
        _clock.Now -= TimeSpan.FromDays(5);
        var service = Service();
        Assert.Equal(LicenceReason.ClockSetBack, service.Evaluate(startTrial: false).Reason);
        Assert.False(service.CanWrite);

        _clock.Now += TimeSpan.FromDays(5);
        Assert.True(service.CanWrite);
    }

    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; }

        public override DateTimeOffset GetUtcNow() => Now;
    }
}
