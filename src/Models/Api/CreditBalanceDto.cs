/*
 * Immutable snapshot of a credit balance. It holds the current credit count, the last decided
 * top-up (id, status code, time and reject text), a low-credit threshold, a low flag and the
 * number of orders waiting for credit. Every value passes through the constructor or an init
 * accessor into a private readonly field, and nothing is computed here.
 */
using System;

namespace ObreNia.Desktop.Models.Api;

// balance carries last decided top-up outcome ({TopUpId, Status, At, RejectReasonText}),
// low-credit threshold and the count of orders waiting for credit.
public sealed record CreditBalanceDto
{
    private readonly decimal _creditCount;
    private readonly Guid? _lastDecidedTopUpId;
    private readonly int? _lastDecidedStatus;
    private readonly DateTimeOffset? _lastDecidedAtUtc;
    private readonly string _lastRejectReasonText;
    private readonly int _lowCreditThreshold;
    private readonly bool _isLow;
    private readonly int _creditWaitingOrderCount;

    /// <summary>
    /// The last three parameters are optional; if omitted, the threshold is 50, IsLow is false and
    /// the waiting-order count is 0. IsLow is not derived from CreditCount and the threshold, so a
    /// call passing CreditCount 10 and omitting IsLow still yields IsLow false.
    /// </summary>
    public CreditBalanceDto(decimal CreditCount, Guid? LastDecidedTopUpId, int? LastDecidedStatus, DateTimeOffset? LastDecidedAtUtc, string LastRejectReasonText, int LowCreditThreshold = 50, bool IsLow = false, int CreditWaitingOrderCount = 0)
    {
        _creditCount = CreditCount;
        _lastDecidedTopUpId = LastDecidedTopUpId;
        _lastDecidedStatus = LastDecidedStatus;
        _lastDecidedAtUtc = LastDecidedAtUtc;
        _lastRejectReasonText = LastRejectReasonText;
        _lowCreditThreshold = LowCreditThreshold;
        _isLow = IsLow;
        _creditWaitingOrderCount = CreditWaitingOrderCount;
    }
    public decimal CreditCount { get => _creditCount; init => _creditCount = value; }
    public Guid? LastDecidedTopUpId { get => _lastDecidedTopUpId; init => _lastDecidedTopUpId = value; }
    public int? LastDecidedStatus { get => _lastDecidedStatus; init => _lastDecidedStatus = value; }
    public DateTimeOffset? LastDecidedAtUtc { get => _lastDecidedAtUtc; init => _lastDecidedAtUtc = value; }
    public string LastRejectReasonText { get => _lastRejectReasonText; init => _lastRejectReasonText = value; }
    public int LowCreditThreshold { get => _lowCreditThreshold; init => _lowCreditThreshold = value; }
    public bool IsLow { get => _isLow; init => _isLow = value; }
    public int CreditWaitingOrderCount { get => _creditWaitingOrderCount; init => _creditWaitingOrderCount = value; }
}
