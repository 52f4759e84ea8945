/*
 * Checks that FixParameterState records a ParameterInfo's state and that GetDeltaFromStates then
 * lists only the properties changed since, each with its saved and current value.
 */
using System;
using SelroLia.DOCs.Data;
using Xunit;

namespace SelroLia.DOCs.Tests.Part016
{
    public class ParameterDeltaTests
    {
        [Fact]
        public void SavedStateGivesOnlyTheChangedColumnPropertiesWithOldAndNewValues()
        {
            // The database layer alters a parameter's column from this delta: the saved state is
            // fixed before editing, and the delta then holds only what changed.
            var parameter = new ParameterInfo(ParameterTypeId.NVarChar)
            {
                Key = new GuidKey(7, Guid.NewGuid()),
                FieldName = "Title",
                Length = 100,
                IsIndexed = true,
                Nullable = true,
            };
            // Must be called before the edits; changes made earlier become part of the saved
            // state.
            parameter.FixParameterState();

            parameter.FieldName = "Caption";
            parameter.Length = 255;
            parameter.IsIndexed = false;

            var delta = parameter.GetDeltaFromStates();

            // FieldName, Length and IsIndexed changed. Nullable and ParameterType did not, so they
            // are absent.
            Assert.Equal(3, delta.Count);
            Assert.False(delta.ContainsKey(nameof(ParameterInfo.Nullable)));
            Assert.False(delta.ContainsKey(nameof(ParameterInfo.ParameterType)));
            // The indexer gives the saved value by default, and passing false gives the current
            // one.
            Assert.Equal("Title", delta[nameof(ParameterInfo.FieldName)]);
            Assert.Equal("Caption", delta[nameof(ParameterInfo.FieldName), false]);
            // Each entry is a pair: Item1 is the saved value and Item2 the current one.
            Assert.True(delta.TryGetValue(nameof(ParameterInfo.IsIndexed), out var indexed));
            Assert.True((bool)indexed.Item1);
            Assert.False((bool)indexed.Item2);
            Assert.Equal(100, delta[nameof(ParameterInfo.Length)]);
        }
    }
}
