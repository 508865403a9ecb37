/*
 * Validates and generates 26-digit NRB account numbers, whose first two digits are a mod-97 check
 * code. Both paths strip spaces with Clean, place the fixed digits 2521 and two check digits after
 * the account part, and fold the digit string into a remainder modulo 97 one digit at a time, so
 * the running int never exceeds 969.
 */
using System;
using System.Linq;

namespace BelvaNex.Forex;

public static class Nrb
{
    public static bool IsValid(string nrb)
    {
        if (nrb == null) throw new ArgumentNullException("nrb");
        nrb = Clean(nrb);

        // spr czy wszystkie znaki s cyframi
        if (nrb.Any(c => !char.IsDigit(c))) return false;

        // spr czy nrb jest rozpoznwane
        if (nrb.Length != 26) return false;

        // 1 przenie pierwsze 2 znaki na koniec
        nrb = nrb + "2521" + nrb.Substring(0, 2);
        // With the line above, moves the check digits behind the fixed suffix: 26 digits become
        // 30, the account part, then 2521, then the check digits.
        nrb = nrb.Remove(0, 2);

        // 2 podstaw litery do cyfr
        // 3 skorzystaj z algorytmu weryfikacji
        // 4 przekszta reszt dzielenia wg odpowiedniego schematu

        int sum = 0;
        for (int i = 0; i < nrb.Length; i++)
        {
            sum *= 10;
            sum += int.Parse(nrb[i].ToString());
            sum %= 97;
        }

        // A correct check code leaves remainder 1.
        return sum == 1;
    }

    public static string Clean(string nrb)
    {
        if (nrb == null) throw new ArgumentNullException("nrb");

        // Only space characters are removed inside the string; Trim also drops other whitespace at
        // both ends.
        return nrb.Trim().Replace(" ", "");
    }

    public static string GenerateNrb(string nrbWithoutCode)
    {
        string nrb = nrbWithoutCode;
        if (nrb == null) throw new ArgumentNullException("nrbWithoutCode");

        nrb = Clean(nrbWithoutCode);

        ValidateCleanNrbWithoutCode(nrb);

        int code = CalculateCodeForNrb(nrb);

        return code.ToString("D2") + nrbWithoutCode;
    }

    private static void ValidateCleanNrbWithoutCode(string nrb)
    {
        if (nrb.Any(c => !char.IsDigit(c))) throw new ArgumentException("nrbWithoutCode");

        if (nrb.Length != 24) throw new ArgumentException("nrbWithoutCode");
    }

    private static int CalculateCodeForNrb(string nrb)
    {
        nrb = nrb + "252100";

        // 4 przekszta reszt dzielenia wg odpowiedniego schematu
        int sum = 0;
        for (int i = 0; i < nrb.Length; i++)
        {
            sum *= 10;
            sum += int.Parse(nrb[i].ToString());
            sum %= 97;
        }

        // With 00 in the check position, 98 minus the remainder gives the code that makes
        // IsValid's fold end at 1; it lies between 2 and 98.
        sum = 98 - sum;

        return sum;
    }
}
