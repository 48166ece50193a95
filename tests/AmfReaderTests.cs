/*
 * Reads single AMF values from hand-built byte sequences through the Amf3Reader that
 * AmfPackets.Read sets up. It checks reference handling in both AMF0 and AMF3, sign handling of
 * AMF3 integers, date decoding in both forms and the refusal of a forged length.
 */
using System;
using System.IO;
using WcfFlashRemoting.AmfObjects;
using Xunit;
using static WcfFlashRemoting.Tests.AmfPackets;

namespace WcfFlashRemoting.Tests
{
    public class AmfReaderTests
    {
        [Fact]
        public void Amf0ReferencesPointAtObjectsReadBefore()
        {
            object[] array = (object[])Read(0x0A, 0, 0, 0, 2, 0x03, 0, 1, "a", 0x05, 0, 0, 0x09, 0x07, 0, 1);

            // Assert.Same requires the reference to yield the very object read earlier, not a
            // copy.
            Assert.Same(array[0], array[1]);
        }

        [Fact]
        public void Amf3TraitsStringsAndObjectsAreSentOnceAndReferredTo()
        {
            // Two Person objects, sealed "name" and dynamic "age", the second by traits and string
            // references, then a reference to the first.
            object[] array = (object[])Read(0x11, 0x09, 0x07, 0x01,
                0x0A, 0x1B, 0x0D, "Person", 0x09, "name", 0x06, 0x07, "Ann", 0x07, "age", 0x04, 0x07, 0x01,
                0x0A, 0x01, 0x06, 0x04, 0x06, 0x04, 0x08, 0x01,
                0x0A, 0x02);

            NamedDictionary first = (NamedDictionary)array[0], second = (NamedDictionary)array[1];
            Assert.Equal("Person", second.TypeName);
            Assert.Equal("Ann", second.Properties["name"]);
            // Each object keeps its own dynamic age even though the second reuses the first one's
            // traits and strings.
            Assert.Equal(7, first.Properties["age"]);
            Assert.Equal(8, second.Properties["age"]);
            Assert.Same(first, array[2]);
        }

        [Fact]
        public void Amf3IntegerKeepsItsSign()
        {
            // Expecting -1 means the reader must sign-extend the value instead of returning a
            // large positive number.
            Assert.Equal(-1, Read(0x11, 0x04, 0xFF, 0xFF, 0xFF, 0xFF));
        }

        [Fact]
        public void DatesAreMillisecondsSince1970Utc()
        {
            DateTime expected = new DateTime(1970, 1, 2, 0, 0, 0, DateTimeKind.Utc);
            byte[] milliseconds = { 0x41, 0x94, 0x99, 0x70, 0x00, 0x00, 0x00, 0x00 };

            // The same milliseconds bytes go through both the AMF0 and the AMF3 date form, so both
            // reads must give the same UTC instant.
            Assert.Equal(expected, ((DateTime)Read(0x0B, milliseconds, 0, 0)).ToUniversalTime());
            Assert.Equal(expected, ((DateTime)Read(0x11, 0x08, 0x01, milliseconds)).ToUniversalTime());
        }

        [Fact]
        public void ForgedAmf3LengthIsRefused()
        {
            // The length claimed before "abc" does not match the bytes that follow, and the reader
            // must throw InvalidDataException rather than read on.
            Assert.Throws<InvalidDataException>(() => Read(0x11, 0x06, 0x8F, 0xFF, 0xFF, 0xFF, "abc"));
        }
    }
}
