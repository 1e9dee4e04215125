/*
 * Checks LateBound.For, which returns a dynamic wrapper that finds methods and properties of the
 * wrapped object by name at run time. Target gathers the cases the wrapper must handle: ref
 * outputs, an omitted optional argument, two names that differ only in case, overloads chosen by
 * argument type, a nested property, and a result whose class is private but implements a public
 * interface. Calls that no member can take must throw MissingMemberException.
 */
using System;
using Torbelio.Sap2000;
using Xunit;

namespace IxraNex.Tests
{
    public class LateBoundTests
    {
        public class Target
        {
            public Child Sub { get; } = new Child();
            /// <summary>
            /// Writes both ref arguments, and the wrapper must copy them back into the caller's
            /// variables.
            /// </summary>
            public int Fill(ref int count, ref string[] names) { count = 2; names = new[] { "A", "B" }; return 0; }
            /// <summary>
            /// When itemType is left out the wrapper must supply its default of 7.
            /// </summary>
            public int Delete(string name, int itemType = 7) => itemType;
            public int exact() => 1;
            /// <summary>
            /// exact and Exact differ only in case, and a call to Exact must reach this one and
            /// return 2.
            /// </summary>
            public int Exact() => 2;
            public string Set(string name, double[] values) => "values";
            public string Set(string name, double value) => "value";
            public IPart Part() => new Hidden();
            /// <summary>
            /// Hidden is private, so its Size is reachable only through the IPart the wrapper
            /// returns.
            /// </summary>
            class Hidden : IPart { public int Size() => 3; }
        }

        public interface IPart { int Size(); }

        public class Child
        {
            public double Twice(double value) => value * 2;
        }

        [Fact]
        public void WritesRefArgumentsBackAndFillsAnOmittedOptional()
        {
            dynamic model = LateBound.For(new Target());
            int count = 0;
            string[] names = new string[0];
            int code = model.Fill(ref count, ref names);
            Assert.Equal(0, code);
            Assert.Equal(2, count);
            Assert.Equal(new[] { "A", "B" }, names);
            Assert.Equal(7, (int)model.Delete("F1"));
            Assert.Equal(0, (int)model.Delete("F1", 0));
        }

        [Fact]
        public void WrapsPropertiesCoercesArgumentsAndFallsBackCaseBlind()
        {
            dynamic model = LateBound.For(new Target());
            // The int 3 must be converted to the double Twice takes, and Sub must come back
            // wrapped so that the chained call works.
            Assert.Equal(6.0, (double)model.Sub.Twice(3));
            Assert.Equal(2, (int)model.Exact());
            // No member is named sub or twice, so the lookup falls back to ignoring case.
            Assert.Equal(84.0, (double)model.sub.twice(42));
            Assert.Equal(3, (int)model.Part().Size());
            Assert.Equal("value", (string)model.Set("A", 2.0));
            Assert.Equal("values", (string)model.Set("A", new[] { 1.0 }));
        }

        [Fact]
        public void AMissingMemberNamesItAndItsArgumentCount()
        {
            dynamic model = LateBound.For(new Target());
            var e = Assert.Throws<MissingMemberException>(() => model.Nothing(1, 2));
            Assert.Contains("'Nothing' taking 2 argument(s)", e.Message);
            Assert.Throws<MissingMemberException>(() => model.NoSuchProperty);
            // Three arguments are more than Delete takes, so that call counts as missing too.
            Assert.Throws<MissingMemberException>(() => model.Delete("F1", 0, 1));
        }
    }
}
