/*
 * Saves a TasksConfig with DataContractSerializer into memory and reads it back, checking that the
 * day flags set before saving are the ones loaded.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using SelroLia.DOCs.ServerConfig;
using Xunit;

namespace SelroLia.DOCs.Tests.Part063
{
    public class TasksConfigTests
    {
        // The maintenance schedule saved as a data contract reads back with its weekdays.
        [Fact]
        public void DataContractRoundTripKeepsTheDays()
        {
            var saved = new TasksConfig();
            saved[DayOfWeek.Sunday] = true;
            saved[DayOfWeek.Monday] = false;

            var serializer = new DataContractSerializer(typeof(TasksConfig));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, saved);
                // The stream is rewound after writing, otherwise ReadObject would start reading at
                // its end.
                stream.Position = 0;
                var loaded = (TasksConfig)serializer.ReadObject(stream);

                Assert.True(loaded.CanRun);
                Assert.True(loaded[DayOfWeek.Sunday]);
                Assert.False(loaded[DayOfWeek.Monday]);
                // Tuesday was never set, yet it reads back as true, so a day left untouched comes
                // back allowed.
                Assert.True(loaded[DayOfWeek.Tuesday]);
            }
        }
    }
}
