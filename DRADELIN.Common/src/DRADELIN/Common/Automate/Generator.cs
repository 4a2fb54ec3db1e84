/*
 * Builds a phone-style numeric string from a fixed prefix followed by random digits drawn from the
 * caller's Random instance, so a seeded Random repeats the same output.
 */
using OBBELOR.Libs;
using DRADELIN.Base;
using DRADELIN.Base.Classes;
using DRADELIN.Base.Common;
using DRADELIN.Base.Contracts;
using DRADELIN.Base.Users;
using LANBEREX.Fields;
using System;
using Microsoft.VisualBasic;
using DRADELIN.Base.Common.Core;
using DRADELIN.Base.Common.Transactions;
using DRADELIN.Base.Documents;
using DRADELIN.Base.Requests;
using static DRADELIN.Common.Utils;
using Tortalor.KORM;

namespace DRADELIN.Common.Automate
{
    public class Generator
    {

        /// <summary>
        /// Builds an 11-digit number: the fixed prefix 7962 plus seven random digits, for example
        /// 79621234567.
        /// </summary>
        public static string GenerateRandomPhone(Random rnd)
        {
            string result = "7962";
            for (int i = 0; i < 7; i++)
            {
                // Next(0, 10) excludes its upper bound, so each pass appends exactly one digit
                // from 0 to 9.
                result += rnd.Next(0, 10);
            }

            return result;
        }
    }
}
