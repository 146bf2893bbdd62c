/*
 * Central palette of fixed MAUI colors used across the UI. Each value is parsed once from a hex
 * string by Color.FromRgba.
 */
using Microsoft.Maui.Graphics;

namespace RemotePLC.Utilities;

/// <summary>
/// These are public static fields that are not readonly, so an assignment anywhere changes the
/// color for every later reader. Several entries come in Light and Dark pairs with matching roles.
/// </summary>
public static class ColorCodes
{
    #region Colors
    public static Color LightLblSelectedColor = Color.FromRgba("#0168B7");
    public static Color LblEditColorLight = Color.FromRgba("#FF4900");
    /// <summary>
    /// The eight-digit form is read as RGBA, so the trailing 00 alpha makes this a fully
    /// transparent white.
    /// </summary>
    public static Color TransparentColor = Color.FromRgba("#ffffff00");
    public static Color BitValueONColor = Color.FromRgba("#21F443");
    public static Color BitValueONDarkColor = Color.FromRgba("#149A29");
    public static Color DisabledValueColor = Color.FromRgba("#AEB4B8");
    public static Color BlackColor = Color.FromRgba("#0A0C13");
    public static Color SmokeColor = Color.FromRgba("#FFFFFF");
    public static Color WhiteColor = Color.FromRgba("#FFFFFF");
    public static Color DarkImgBtn = Color.FromRgba("#E7E7FC");
    public static Color DarkLblSelectedColor = Color.FromRgba("#507FF5");
    public static Color DarkPLCFrameBgColor = Color.FromRgba("#13151E");
    public static Color LightRadioBorderColor = Color.FromRgba("#ECEEEF");
    public static Color DarkRadioBorderColor = Color.FromRgba("#1C1E29");
    public static Color LightGrayColor = Color.FromRgba("#D3D3D3");
    public static Color DarkGrayColor = Color.FromRgba("#A9A9A9");
    public static Color GrayColor = Color.FromRgba("#808080");
    public static Color RedColor = Color.FromRgba("#FF0000");
    public static Color LightGridSelectColor = Color.FromRgba("#0368B8");
    public static Color DarkGridSelectColor = Color.FromRgba("#507FF5");
    #endregion
}
