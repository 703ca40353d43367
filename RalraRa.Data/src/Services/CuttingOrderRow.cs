/*
 * Declares an immutable row holding one order's listing fields: number, date, customer name,
 * status, piece count and cut confirmation.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.EntityFrameworkCore;
using RalraRa.Core.Catalog;
using RalraRa.Core.Orders;

namespace RalraRa.Data.Services;

/// <summary>
/// As a positional record, two rows compare equal when all seven fields match.
/// </summary>
public sealed record CuttingOrderRow(
    int Id,
    string Number,
    DateOnly Date,
    string CustomerName,
    OrderStatus Status,
    int PieceCount,
    bool HasConfirmedCut);
