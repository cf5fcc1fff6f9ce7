/*
 * Runs xUnit facts that call static text, number, list, unit and angle helpers with fixed inputs
 * and assert their exact outputs or exceptions. The tests share no state and need no set order.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace Tests
{
    public class TextTests
    {
        [Fact]
        public void StringNodesChangeCaseConvertAndClassifyText()
        {
            var cases = List.String.ChangeCase("hello world");
            // The three cases are gathered into one array, so a single Equal checks them in order.
            Assert.Equal(new object[] { "Hello World", "hello world", "HELLO WORLD" }, new[] { cases["Title"], cases["Lower"], cases["Upper"] });
            Assert.Equal("Pipe Run", List.String.ToTitle("pipe run"));
            // Null input is expected to give the text "NULL" instead of throwing.
            Assert.Equal("NULL", List.String.ToUpper(null));
            Assert.Equal("abc", List.String.ToLower("ABC"));
            Assert.Equal(12, List.String.ToNumber("12"));
            Assert.Equal(2.5, List.String.ToNumber("2.5"));
            // Each pair of hex digits becomes one byte, and mixed-case digits are accepted.
            Assert.Equal(new byte[] { 0x1F, 0xA0 }, List.String.ConvertStringToHex("1Fa0"));
            // The separator goes between bytes, and the digits come out in upper case.
            Assert.Equal("1F-A0", List.String.ConvertHexToString(new byte[] { 0x1F, 0xA0 }, "-"));
            Assert.True(List.String.IsNumber("42"));
            // The decimal point makes "4.2" fail, so only digits pass.
            Assert.False(List.String.IsNumber("4.2"));
            Assert.True(List.String.IsAlphabetic("abc"));
            Assert.False(List.String.IsAlphabetic("ab1"));
            Assert.True(List.String.IsPunctuation("!"));
            Assert.False(List.String.IsPunctuation("a"));
            // Mixed input and a space both fail, so every character must be punctuation.
            Assert.False(List.String.IsPunctuation("ab1"));
            Assert.False(List.String.IsPunctuation("a b"));
            Assert.True(List.String.IsAlphanumeric("ab12"));
            Assert.False(List.String.IsAlphanumeric("a-b"));
            Assert.True(List.String.ContainsNumber("DN50"));
            // Digit runs are returned in the order they appear.
            Assert.Equal(new[] { "50", "20" }, List.String.NumberInString("DN50 x 20"));
            Assert.Equal(new[] { "50", "20" }, List.String.NumberInStrings("DN50 x 20"));
            // Tabs, repeated spaces and spaces at either end yield no empty entries.
            Assert.Equal(new[] { "a", "b", "c" }, List.String.SplitOnWhitespace("  a  b\tc "));
            Assert.Equal("ab", List.String.RemoveInvalidChars("a/b"));
        }

        [Fact]
        public void NumberAndListNodesCompareAndKeepValues()
        {
            var numbers = new List<double> { 3, 9, 1 };
            Assert.Equal(9, List.Number.MaxValue(numbers));
            Assert.Equal(1, List.Number.MinValue(numbers));
            // A gap of 0.000001 counts as equal but 0.1 does not.
            Assert.True(List.Number.IsEqual(1, 1.000001));
            Assert.False(List.Number.IsEqual(1, 1.1));
            Assert.Empty((List<string>)List.List.RemoveNulls(null));
            Assert.Equal(new List<object> { "Pipe", 3 }, List.List.RemoveNulls(new List<object> { "Pipe", null, 3 }));
        }

        [Fact]
        public void UnitAndAngleNodesConvert()
        {
            Assert.Equal(Math.PI, Systems.Math.DegToRadius(180), 9);
            Assert.Equal(180, Systems.Math.RadToDegrees(Math.PI), 9);
            Assert.Equal(1, Systems.Math.ToFeet(304.8), 9);
            // 304.8 is expected with leading spaces that pad it to eight characters.
            Assert.Equal("   304.8", Systems.Math.FootToMmString(1));
            Assert.Equal("1.5", Geometry.Geometry.RealString(1.5));
            Assert.Equal("90 degrees", Geometry.Geometry.AngleString(Math.PI / 2));
        }

        [Fact]
        public void HexOfOddLengthAndNumberOfAWordAreRefused()
        {
            // Assert.Throws needs the exact type Exception, not a subclass.
            var odd = Assert.Throws<Exception>(() => List.String.ConvertStringToHex("abc"));
            Assert.Equal("The binary key cannot have an odd number of digits", odd.Message);
            Assert.Throws<ArgumentException>(() => List.String.ToNumber("pipe"));
        }
    }
}
