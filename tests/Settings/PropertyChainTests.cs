/*
 * Checks DefaultPropertyChain, which links a source name to target names given as strings or
 * member expressions. Through UserProvider, it also checks the read and write rules of a
 * string-mapped provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NVIDIA.Settings.ConfigurationProvider;
using Xunit;

namespace Parts.Tests.Settings
{
    public class PropertyChainTests
    {
        /// <summary>
        /// These properties exist only so member expressions can name Target and Other.
        /// </summary>
        public string Target => string.Empty;

        public string Other => string.Empty;

        [Fact]
        public void ReferencesAreAssignedFoundAndRemoved()
        {
            var chain = new DefaultPropertyChain();
            chain.Assign("Source").PointsTo("A");
            chain.Assign("Source").PointsTo(() => Target);
            chain.Assign("Source").PointsTo("A");
            chain.Assign(() => Other).PointsTo("A");

            // Three assignments to Source make one reference, and the repeated A is kept once, in
            // first-assigned order.
            var source = Assert.Single(chain.FindReferenceBySource("Source"));
            Assert.Equal(new[] { "A", "Target" }, source.Targets);
            Assert.Equal(new[] { "Source", "Other" }, chain.FindReferenceByTarget("A").Select(x => x.Source));
            // Looking up by expression yields the same reference object as looking up by name.
            Assert.Same(source, Assert.Single(chain.FindReferenceByTarget(() => Target)));

            // Removing A drops the reference from Other, which is left with no target, and trims A
            // from the reference from Source.
            chain.UnAssignTarget("A");
            Assert.Empty(chain.FindReferenceBySource("Other"));
            Assert.Equal(new[] { "Target" }, source.Targets);

            chain.UnAssignTarget(() => Target);
            Assert.Empty(chain.FindReferenceBySource("Source"));

            chain.Assign("X").PointsTo("Y");
            chain.RemoveReference(chain.FindReferenceBySource("X"));
            Assert.Empty(chain.FindReferenceByTarget("Y"));
        }

        [Fact]
        public void BlankSourcesAndNonMemberExpressionsAreRefused()
        {
            var chain = new DefaultPropertyChain();

            // A whitespace source throws ArgumentNullException; an expression that calls a method
            // rather than naming a member throws ArgumentException.
            Assert.Throws<ArgumentNullException>(() => chain.Assign(" "));
            Assert.Throws<ArgumentException>(() => chain.Assign(() => Target.ToString()));
        }

        [Fact]
        public void StringMappedValuesGoThroughTheirDelegatesAndFailuresAreReported()
        {
            var provider = new UserProvider(3, ("A", 1));

            provider.Write("A", 2);
            Assert.Equal(2, provider.Read("A"));
            Assert.Equal(3, provider.Level);
            Assert.False(provider.Contains("B"));
            Assert.Throws<KeyNotFoundException>(() => provider.Read("B"));
            Assert.Throws<KeyNotFoundException>(() => provider.Write("B", 1));
            // An unknown name throws on both read and write, while a write the delegate rejects
            // throws InvalidOperationException.
            Assert.Contains("Failed to write", Assert.Throws<InvalidOperationException>(() => provider.Write("A", null)).Message);

            // Emptying the backing map leaves the name registered, so Contains stays true while
            // the read fails.
            provider.Values.Remove("A");
            Assert.True(provider.Contains("A"));
            Assert.Throws<InvalidOperationException>(() => provider.Read("A"));
        }
    }
}
