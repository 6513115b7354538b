/*
 * Pins the input checks and code helpers of base_function to fixed inputs and outputs. It covers
 * what each check accepts and rejects, barcode check digits, bill-number counters, the digit
 * shuffle of get_keyPress, lengths and substrings where a Chinese character counts as two,
 * tab-separated cells, number conversion and SetCryption.
 */
using Jalmevik.Forest;
using Xunit;

// Checks and codes of base_function.
public class ChecksTests
{
    [Fact]
    public void ChecksAcceptWhatTheirRuleAllowsOnly()
    {
        Assert.True(base_function.IsNumber("12.5") && base_function.IsNumber(".5") && base_function.IsNumber("7"));
        // Empty text, a lone dot, a sign, a second dot and letters are all rejected.
        Assert.False(base_function.IsNumber("") || base_function.IsNumber(".") || base_function.IsNumber("-1")
            || base_function.IsNumber("1.2.3") || base_function.IsNumber("1a"));
        Assert.True(base_function.IsDateTime("2024.01.31") && base_function.IsDate("2024-01-31 10:20"));
        Assert.False(base_function.IsDateTime("2024.13.01") || base_function.IsDate("abc"));
        Assert.True(base_function.IsEmailAddress("li.na-1@shop.example.com"));
        Assert.False(base_function.IsEmailAddress("li@shop") || base_function.IsEmailAddress("shop.example.com"));
        Assert.True(base_function.IsMobilePhone("13800138000"));
        // Ten digits, or a first digit other than 1, fail.
        Assert.False(base_function.IsMobilePhone("1380013800") || base_function.IsMobilePhone("23800138000"));
        Assert.True(base_function.IsIpAddress("192.168.1.255"));
        Assert.False(base_function.IsIpAddress("256.1.1.1") || base_function.IsIpAddress("1.2.3") || base_function.IsIpAddress("a.b.c.d"));
    }

    [Fact]
    public void CodesCarryTheirCheckDigitsAndCounters()
    {
        // EAN-13, EAN-8 (a given check digit is computed anew), ITF-14; other lengths give nothing.
        Assert.Equal("6901234567892", base_function.GetBarcode("690123456789"));
        // 690123456789: digits at odd places sum to 26, digits at even places to 34, and 26 + 3 ×
        // 34 = 128, so the check digit is 2; a given last digit 0 is replaced.
        Assert.Equal("6901234567892", base_function.GetBarcode("6901234567890"));
        // With weights 3 and 1 from the left, 9638507 gives 86, so the check digit is 4.
        Assert.Equal("96385074", base_function.GetBarcode("9638507"));
        Assert.Equal("1", base_function.GetBarcodeFlag("1234567890123", "itf14"));
        Assert.Equal("", base_function.GetBarcode("12345"));
        // The counter keeps its width with leading zeros and keeps any letter prefix.
        Assert.Equal("AB010", base_function.GetNextBillid("AB009"));
        Assert.Equal("124", base_function.GetNextBillid("123"));
        // Odd digits in order, even digits reversed, when the last digit checks the sum.
        Assert.Equal("132", base_function.get_keyPress("12-36"));
        Assert.Equal("", base_function.get_keyPress("1235"));
        // 2 + 1 + 2 = 5.
        Assert.Equal(5, base_function.GetChineseStringLength("中a文"));
        Assert.Equal("中a", base_function.GetChineseSubstring("中a文b", 3));
        // A cut that would split a character drops it, so 3 yields only 中.
        Assert.Equal("中", base_function.GetChineseSubstring("中文", 3));
        // Row and column count from 1; a row or column past the end gives empty text.
        Assert.Equal("d", base_function.GetCellFromString("a\tb\nc\td", 2, 2));
        Assert.Equal("", base_function.GetCellFromString("a\tb\nc\td", 3, 1) + base_function.GetCellFromString("a\tb", 1, 3));
        // Unparsable text and a zero long both give 0, leaving 2.5.
        Assert.Equal(2.5, base_function.ConvertToDouble("2.5") + base_function.ConvertToDouble("x") + base_function.ConvertToDouble(0L));
        Assert.Equal(7.5, base_function.ConvertToDouble(2.5m) + base_function.ConvertToDouble(5));
        // 'c'*333*1 + 'a'*199*1 + 'd'*333*2 + 'b'*199*2; a shorter text counts as zeros.
        Assert.Equal("157874", base_function.SetCryption("ab", "cd", -1));
        // 'a' is 97, and 97 × 333 = 32301.
        Assert.Equal("32301", base_function.SetCryption("", "a", -1));
    }
}
