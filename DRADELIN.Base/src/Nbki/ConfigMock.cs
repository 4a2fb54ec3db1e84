/*
 * Holds the Nbki module settings as plain get/set properties behind IConfig: an enabled flag,
 * member code and name, user id, two passwords, org unit and main URI. No property has a default
 * or any validation, so callers set whatever values their setup needs.
 */
namespace DRADELIN.Base.Nbki
{
    public class ConfigMock : IConfig
    {
        public bool ModulesNbkiEnabledBool
        {
            get;
            set;
        }
        public string ModulesNbkiMemberCode
        {
            get;
            set;
        }
        public string ModulesNbkiMemberName
        {
            get;
            set;
        }
        public string ModulesNbkiUserId
        {
            get;
            set;
        }
        public string ModulesNbkiPassword
        {
            get;
            set;
        }
        public string ModulesNbkiOrgUnit
        {
            get;
            set;
        }

        public string ModulesNbkiMainUri
        {
            get;
            set;
        }

        public string ModulesNbkiSendPassword
        {
            get;
            set;
        }
    }
}
