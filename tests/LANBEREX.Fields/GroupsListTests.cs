/*
 * Exercises GroupsList, an ordered list of field-group steps. Values set by field code must
 * survive the trip through Json and RestoreObject, and ClearAll must reset step states. A
 * SummaryView must take the first code variant that has a value. GetStepsForEdit must limit
 * editing to the steps after the last security step before the given one.
 */
using System.Collections.Generic;
using LANBEREX.Fields;
using Xunit;

namespace Back.Tests.Fields
{
    public class GroupsListTests
    {
        /// <summary>
        /// Two steps with one field each, so lookups by "name" and "vin" land in different groups.
        /// </summary>
        private static GroupsList TwoSteps()
        {
            var list = new GroupsList();
            list.Steps.Add(new FieldGroup { Code = "client", Order = 0, Fields = new List<Field> { new Field { Code = "name", Title = "Имя" } } });
            list.Steps.Add(new FieldGroup { Code = "car", Order = 1, Fields = new List<Field> { new Field { Code = "vin", Title = "VIN" } } });
            return list;
        }

        [Fact]
        public void StepValuesSurviveTheJsonRoundTrip()
        {
            var list = TwoSteps();
            list.SetStepValue("vin", "XTA21099043543210");
            // Setting a code that no field has is expected to be ignored; reading it back gives an
            // empty string rather than null or an exception.
            list.SetStepValue("unknown", "ignored");

            var restored = GroupsList.RestoreObject(list.Json);

            Assert.Equal("XTA21099043543210", restored.GetStepsValue("vin"));
            Assert.Equal("", restored.GetStepsValue("unknown"));
            // No state was ever set, so the restored step should still report New.
            Assert.Equal(FieldGroupStates.New, restored.GetStep("car").FieldGroupState);
        }

        [Fact]
        public void ClearAllResetsEveryStepToNew()
        {
            var list = TwoSteps();
            list.Steps[0].FieldGroupState = FieldGroupStates.EditSuccess;
            list.ClearAll();
            Assert.All(list.Steps, s => Assert.Equal(FieldGroupStates.New, s.FieldGroupState));
        }

        [Fact]
        public void SummaryFallsBackToTheNextVariantWhenTheFirstIsEmpty()
        {
            var list = TwoSteps();
            list.SetStepValue("vin", "XTA21099043543210");
            // The first variant "name" has no value set, so the summary is expected to fall back
            // to the second variant, "vin".
            list.SummaryInfo.Add(new SummaryView { Title = "Авто", CodesList = new List<string[]> { new[] { "name" }, new[] { "vin" } } });

            Assert.Equal("XTA21099043543210", list.SummaryFields[0].Value);
        }

        [Fact]
        public void EditableStepsStartAfterTheNearestSecurityStep()
        {
            var list = new GroupsList();
            for (int i = 0; i < 6; i++)
                list.Steps.Add(new FieldGroup { Code = "s" + i, Order = i, IsSecurity = i == 1 || i == 3, Fields = new List<Field>() });

            var steps = list.GetStepsForEdit(list.Steps[5]);

            Assert.Equal(new[] { "s4", "s5" }, steps.ConvertAll(x => x.Code));
        }
    }
}
