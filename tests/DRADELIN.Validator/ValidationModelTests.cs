/*
 * Checks how FieldValidResult reads its string Value as other types, and how ValidationSummary
 * folds results into TotalOk and a lookup by field code. Spaces between digits are dropped for
 * longs, and a fraction gives null rather than a truncated long. A comma works as the decimal
 * separator, "да" reads as true and dates are day-first. A bracketed list gives longs, and enums
 * accept either the number or the name in another case.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Validator.Validation;
using Xunit;

namespace Back.Tests.Validator
{
    public class ValidationModelTests
    {
        /// <summary>
        /// The values are set explicitly so that "2" maps to Green and "7" matches no member.
        /// </summary>
        private enum Colour
        {
            Red = 1,
            Green = 2,
        }

        [Fact]
        public void FieldValuesAreReadAsTheirTypes()
        {
            Assert.Equal(1234L, new FieldValidResult { Value = "1 234" }.LongValue);
            Assert.Null(new FieldValidResult { Value = "12.5" }.LongValue);
            Assert.Equal(12.5m, new FieldValidResult { Value = "12,5" }.DecimalValue);
            Assert.Equal(true, new FieldValidResult { Value = "да" }.BoolValue);
            Assert.Equal(new DateTime(2024, 3, 5), new FieldValidResult { Value = "05.03.2024" }.DateTimeValue);
            Assert.Equal(new List<long> { 3, 4 }, new FieldValidResult { Value = "[3,4]" }.LstLongValue);
            Assert.Equal(Colour.Green, new FieldValidResult { Value = "2" }.EnumValue<Colour>());
            Assert.False(new FieldValidResult { Value = "7" }.TryEnumValue<Colour>(out _));
            Assert.Equal(Colour.Red, new FieldValidResult { Value = "red" }.EnumValue<Colour>());
        }

        [Fact]
        public void SummaryFailsOnlyForARequiredFieldInError()
        {
            var optional = new FieldValidResult { FieldCode = "a", IsRequired = false, State = FieldValidStates.Error };
            var required = new FieldValidResult { FieldCode = "b", State = FieldValidStates.Ok };

            // The optional field in Error does not fail the summary. Field b never sets
            // IsRequired, and making it Invalid below fails the summary, so the default is
            // expected to count as required.
            Assert.True(new ValidationSummary(new[] { optional, required }).TotalOk);

            required.State = FieldValidStates.Invalid;
            var summary = new ValidationSummary(new[] { optional, required });

            Assert.False(summary.TotalOk);
            // Results is keyed by FieldCode and holds the very instance passed in.
            Assert.Same(required, summary.Results["b"]);
        }
    }
}
