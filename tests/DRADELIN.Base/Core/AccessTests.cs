/*
 * Checks AccessFactory.ReadyToAdd and ReadyToRead against a hand-filled module manager. It also
 * checks UserRoleCacheItem's reading level for a role permitted all modules. Levels answers the
 * adding level from its dictionary and None for every other kind of access, so each test controls
 * exactly one level. A refusal comes with a non-empty reason, and an approval with an empty one.
 */
using System;
using System.Collections.Generic;
using DRADELIN.Base.Common.BaseObjects;
using DRADELIN.Base.Modules;
using DRADELIN.Base.UserRoles;
using DRADELIN.Base.UserRoles.RoleModuleSettings;
using Xunit;

namespace Back.Tests.Base.Core
{
    public class AccessTests
    {
        /// <summary>
        /// Module access levels of one user, filled in the test.
        /// </summary>
        private class Levels : IModuleManager
        {
            /// <summary>
            /// Public so a test can set a level per object type; any type not in the dictionary
            /// reads as None through Get.
            /// </summary>
            public Dictionary<BaseObjectTypes, CommonPermitionLevels> Adding = new Dictionary<BaseObjectTypes, CommonPermitionLevels>();
            private CommonPermitionLevels Get(BaseObjectTypes t) => Adding.TryGetValue(t, out var l) ? l : CommonPermitionLevels.None;
            public IEnumerable<string> GetAllBaseModuleIds(bool onlyMainForTypes = false) => new string[0];
            /// <summary>
            /// The implemented types are exactly those given an adding level.
            /// </summary>
            public IEnumerable<BaseObjectTypes> GetImplementedModulesTypes() => Adding.Keys;
            public CommonPermitionLevels GetDataReadingAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
            public CommonPermitionLevels GetDataAddingAccessLevel(BaseObjectTypes type) => Get(type);
            public CommonPermitionLevels GetModuleFunctionsAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
            public CommonPermitionLevels GetDataModificationAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
            public CommonPermitionLevels GetDataDropAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
            public CommonPermitionLevels GetDataOutloadingAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
            public CommonPermitionLevels GetFinancialDataAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
            public CommonPermitionLevels GetDataReportsAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
            public CommonPermitionLevels GetFlagsAccessLevel(BaseObjectTypes type) => CommonPermitionLevels.None;
        }

        [Fact]
        public void AddingIsAllowedOnlyAboveNone()
        {
            var levels = new Levels();
            // A level above None lets ReadyToAdd pass for Client. Request has no entry, so it
            // falls to None and is refused.
            levels.Adding[BaseObjectTypes.Client] = CommonPermitionLevels.Basiс;

            Assert.True(AccessFactory.ReadyToAdd(levels, BaseObjectTypes.Client, null, DateTime.Now, out var reason));
            Assert.Equal("", reason);
            Assert.False(AccessFactory.ReadyToAdd(levels, BaseObjectTypes.Request, null, DateTime.Now, out reason));
            Assert.False(string.IsNullOrEmpty(reason));
        }

        [Fact]
        public void AnAllModulesRoleGetsFullEvenWhereItsModuleLevelIsLower()
        {
            // AllModulesAccessPermitted overrides the module's own Limited setting, so the cache
            // item gives Full for "clients".
            var role = new UserRole { AllModulesAccessPermitted = true };
            var settings = new Dictionary<string, IRoleModuleSetting> { { "clients", new RoleModuleSetting { DataReadingAccessLevel = CommonPermitionLevels.Limited } } };

            Assert.Equal(CommonPermitionLevels.Full, new UserRoleCacheItem(role, settings).GetDataReadingAccessLevel("clients"));
        }

        [Fact]
        public void NoModuleManagerOrObjectMeansNoAccess()
        {
            Assert.False(AccessFactory.ReadyToAdd(null, BaseObjectTypes.Client, null, DateTime.Now, out _));
            // With a manager present but null passed for the object, reading is still refused, and
            // a reason is given.
            Assert.False(AccessFactory.ReadyToRead(new Levels(), null, null, DateTime.Now, out var reason));
            Assert.False(string.IsNullOrEmpty(reason));
        }
    }
}
