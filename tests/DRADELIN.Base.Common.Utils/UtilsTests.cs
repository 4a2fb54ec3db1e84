/*
 * Checks the ExceptionsEater wrappers, which turn a thrown exception into a result or default
 * value, and the JSON and string extension methods, including their fallbacks on bad input.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.Utils.Exceptions;
using DRADELIN.Base.Common.Utils.Json;
using Xunit;

namespace Back.Tests.Utils
{
    public class UtilsTests
    {
        public class Sample
        {
            public string Name { get; set; }
            public List<long> Ids { get; set; }
            public DateTime When { get; set; }
        }

        [Fact]
        public void ExceptionsEaterGivesTheErrorBackOrPassesListedTypesOn()
        {
            Action failing = () => throw new InvalidOperationException("boom");

            // TryCallDefault returns false and hands back the caught exception through its out
            // parameter.
            Assert.False(failing.TryCallDefault(out var error));
            Assert.Equal("boom", error.Message);
            Assert.Equal(-1, ExceptionsEater.CallDefault<int>(() => throw new FormatException(), -1));
            // Exception types listed in the third argument are rethrown instead of caught.
            Assert.Throws<InvalidOperationException>(() =>
                ExceptionsEater.TryCall(failing, out _, new[] { typeof(InvalidOperationException) }));
            // A call that does not throw gives true and a null error.
            Assert.True(ExceptionsEater.TryCallDefault(() => { }, out var none));
            Assert.Null(none);
        }

        [Fact]
        public void JsonExtensionRoundTripsAndFallsBackOnBadText()
        {
            var sample = new Sample { Name = "Иван", Ids = new List<long> { 1, 2 }, When = new DateTime(2024, 5, 6, 7, 8, 9) };

            var copy = sample.Serialize().Deserialize<Sample>();

            Assert.Equal("Иван", copy.Name);
            Assert.Equal(new List<long> { 1, 2 }, copy.Ids);
            Assert.Equal(sample.When, copy.When);
            // Malformed text yields the given default 7, and a null string deserialises to null
            // instead of throwing.
            Assert.Equal(7, "{not json".Deserialize(7));
            Assert.Null(((string)null).Deserialize<Sample>());
            // GetInt drops the spaces, so "1 234 567" becomes 1234567; unparsable text gives the
            // default passed in.
            Assert.Equal(1234567, "1 234 567".GetInt());
            Assert.Equal(-1, "x".GetInt(-1));
        }
    }
}
