/*
 * Fixes the card and book number rules of VipCard, VipBook and ElvatixSchema: a leading digit and
 * check digit, the face-to-bone digit shuffle, seed-bound encoding and the password hash.
 */
using Elvatix;
using Jalmevik.Forest;
using Xunit;

public class CardNumberTests
{
    [Fact]
    public void NewCardAndBookNumbersCarryACheckDigitThatKeyPressAccepts()
    {
        var card = VipCard.NewCardId();
        Assert.Matches("^1[0-9]{15}$", card);
        Assert.Equal(ElvatixSchema.GetDigitChecksum(card.Substring(0, 15)), card[15] - '0');
        Assert.NotEqual(string.Empty, base_function.get_keyPress(card));
        // The last digit becomes (d + 1) mod 10, so it always differs; for example, 9 becomes 0.
        var bad = card.Substring(0, 15) + (char)('0' + (card[15] - '0' + 1) % 10);
        Assert.Equal(string.Empty, base_function.get_keyPress(bad));

        var book = VipBook.NewBookNumber();
        Assert.Matches("^2[0-9]{15}$", book);
        Assert.NotEqual(string.Empty, base_function.get_keyPress(book));
    }

    [Fact]
    public void FaceAndBoneNumbersRoundTripThroughKeyPress()
    {
        // Bone 152435 holds face digits 1, 2, 3 at odd places and 5, 4 at even places, with a
        // check digit 5 last; odd places in order and even places reversed give back 12345.
        Assert.Equal("152435", VipCard.NewCardBoneNumber("12345"));
        Assert.Equal("14230", VipCard.NewCardBoneNumber("1234"));
        Assert.Equal("12345", VipCard.GetCardFaceNumber("152435"));
        Assert.Equal("1234", VipCard.GetCardFaceNumber("14230"));
        var face = VipCard.NewCardId();
        Assert.Equal(face, VipCard.GetCardFaceNumber(VipCard.NewCardBoneNumber(face)));
        // Only the check digit differs from 152435, and that alone yields an empty string.
        Assert.Equal(string.Empty, VipCard.GetCardFaceNumber("152436"));
    }

    [Fact]
    public void NumbersDecodeOnlyUnderTheSeedThatEncodedThem()
    {
        var card = VipCard.NewCardId();
        var seed = ElvatixSchema.HashSeed;
        try
        {
            SchemaHost.SetHashSeed("cards-seed-A");
            var bone = VipCard.EncodeVipNumber(card);
            // The encoded number is one digit longer than the card id.
            Assert.Equal(card.Length + 1, bone.Length);
            Assert.Equal(card, VipCard.DecodeVipNumber(bone));
            var bad = bone.Substring(0, card.Length) + (char)('0' + (bone[card.Length] - '0' + 1) % 10);
            Assert.Equal(string.Empty, VipCard.DecodeVipNumber(bad));

            SchemaHost.SetHashSeed("cards-seed-B");
            Assert.NotEqual(card, VipCard.DecodeVipNumber(bone));
        }
        finally { SchemaHost.SetHashSeed(seed); }
    }

    [Fact]
    public void PasswordIsTheMd5OfItBetweenPlusSigns()
    {
        Assert.Equal("365457b4011b0a8f5f6a272695a54477", VipCard.EncodePassword("secret"));
    }
}
