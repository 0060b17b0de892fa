/*
 * Stores the CSV delimiter and quote characters in slots 0 and 1 of a per-instance
 * special-character array, and exposes them as properties.
 */
using System;
using System.Diagnostics.Contracts;
using UnityEngine;

namespace Mono.Csv
{
    public abstract class CsvFileCommon
    {
        private const Int32 DelimiterIndex = 0;
        private const Int32 QuoteIndex = 1;

        /// <summary>
        /// The defaults are a comma delimiter and a double-quote; setting Delimiter or Quote
        /// rewrites this array, so readers of it see the current characters.
        /// </summary>
        protected Char[] SpecialChars = { ',', '"', '\r', '\n' };

        protected CsvFileCommon()
        {

        }

        public Char Delimiter
        {
            get { return this.SpecialChars[DelimiterIndex]; }
            set { this.SpecialChars[DelimiterIndex] = value; }
        }

        public Char Quote
        {
            get { return this.SpecialChars[QuoteIndex]; }
            set { this.SpecialChars[QuoteIndex] = value; }
        }
    }
}
