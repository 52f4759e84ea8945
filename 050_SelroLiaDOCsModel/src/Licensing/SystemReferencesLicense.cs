/*
 * Answers whether a reference id belongs to a fixed set of system references, held in a static
 * HashSet of Guids built from string literals plus SystemParameterGroups.Tasks. The set is filled
 * when the type's static fields are initialized, and each call to IsSystemReference is a single
 * hash lookup with no other state involved.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Model.Licensing
{
    /// <summary>
    /// No instance members are declared. Its only entry point is the static IsSystemReference.
    /// </summary>
    class SystemReferencesLicense
    {
        /// <summary>
        /// Returns true only for a Guid that is in the set; every other value, one never added
        /// included, gives false. Matching is by Guid value equality, so two Guids built separately
        /// from the same text are equal, with no case or formatting concerns once parsed.
        /// </summary>
        public static bool IsSystemReference(Guid referenceId)
        {
            // HashSet.Contains hashes the Guid, so the cost does not grow with the number of
            // entries, unlike a list scan.
            return _systemReferences.Contains(referenceId);
        }

        /// <summary>
        /// Initialized as a static field, so the set exists before IsSystemReference first reads
        /// it, even though it is declared after the method. Each literal is parsed by the Guid
        /// constructor during type initialization, so a malformed literal would make the type
        /// unusable. Repeated values would collapse into one entry. The last entry is taken from
        /// SystemParameterGroups.Tasks, so the set also follows whatever that member holds.
        /// </summary>
        static HashSet<Guid> _systemReferences = new HashSet<Guid>
        {
            new Guid("8ee861f3-a434-4c24-b969-0896730b93ea"),
            new Guid("01c51d4c-e07d-4f31-9346-5697399a09fb"),
            new Guid("fed09770-fff0-4575-840d-f5292a732a93"),
            new Guid("a0fcd27d-e0f2-4c5a-bba3-8a452508e6b3"),
            new Guid("db7b5def-dd0e-4d48-996e-ea0ed12ab5ea"),
            new Guid("a2538156-3120-4cfd-9e4b-d285a8840f82"),
            new Guid("79b81852-bd07-4375-b653-bbf1c568a2c7"),
            new Guid("d3396686-2cb9-44ff-994b-d446c0a42515"),
            new Guid("3e6df4d0-b1d8-4375-978c-4da676604cca"),
            new Guid("86226d08-6fee-49b7-b170-f92d1d125eab"),
            new Guid("ae95aab2-269a-4f4a-bbc6-23cfada9d2c6"),
            new Guid("4b79cfef-89a8-4cb0-8857-20691579c14e"),
            new Guid("6dcdc95f-993b-4666-8136-7ee9d29b6d13"),
            new Guid("36f16a0b-7315-4d6c-865a-103059b492d7"),
            new Guid("28029923-4832-4875-a274-dfd3628a9157"),
            new Guid("fe60bf63-8cc3-4a25-bc46-798a0e09dcdb"),
            new Guid("e0ebbdf1-9a92-4b54-b490-7d37fb1cd51e"),
            new Guid("244bec06-cbb2-4688-8aad-be87a6f6a2b2"),
            new Guid("9c5d65f6-d5d6-4495-b09d-2c8a27df5598"),
            new Guid("fd8c8718-f22e-494b-ade5-cdca91704178"),
            new Guid("29d98631-8d3e-4db1-b81e-eb37435a0c80"),
            new Guid("c5e7ae00-90f2-49e9-a16c-f51ed087752a"),
            new Guid("ac46ca13-6649-4bbb-87d5-e7d570783f26"),
            new Guid("7f18c233-87ce-4966-af6a-e061189d3e76"),
            new Guid("9e5e43d4-5e38-4fd3-9599-81f05c8858ab"),
            new Guid("ae547985-0b52-4ba2-9cb3-76c07245a4ab"),
            new Guid("73196355-b7f5-4e6b-b32a-2c2352f120cd"),
            new Guid("9b952f86-c77d-4ce1-85fa-9266efa9cc42"),
            new Guid("84451595-40ca-41c0-88ad-dda393b28fe7"),
            new Guid("41470eff-ccd0-41cc-86c7-c52ff7c33108"),
            new Guid("423839f0-4705-4252-b8c1-011a938ef21f"),
            new Guid("c789eb9e-fb89-4fff-86e3-5b4e24dfa924"),
            new Guid("36d114a1-dc45-483d-ba98-215627a63443"),
            new Guid("71f942b1-d103-4e9e-baba-de756a6b2040"),
            new Guid("0952b11f-5f03-4fb5-b48e-6cdbd5aae607"),
            new Guid("371762b7-9ccf-4ce0-924d-6eb25f863d09"),
            new Guid("6683b47f-9a62-4c61-9147-3310843892cb"),
            new Guid("e814922d-10e3-49ee-9920-aaea2e19cc4d"),
            new Guid("eb9dfcdc-21f5-46a0-863d-3917d9002867"),
            new Guid("b2d224d0-7b08-4fe9-b3ae-2a7f0a107d29"),
            new Guid("b1e53a83-9d59-43c8-9715-594eb8cd0df6"),
            new Guid("ad3f4e41-959f-41ea-8b07-b90384119491"),
            new Guid("1db15b40-2f0b-4628-a8bb-afadb8f92e2d"),
            new Guid("0c6cd73f-214a-47e8-933c-68a510556567"),
            new Guid("0b60a94f-ead6-4770-b1d2-e6f39c7f0716"),
            new Guid("2e6a9419-e008-4f45-901a-30ce2caff481"),
            new Guid("0ba877d8-b0c8-4ca3-b25b-361c5d0707c2"),
            new Guid("b9acb7eb-13b5-49b7-94d6-987b4adc54d8"),
            new Guid("0564ff25-ed71-477b-83e3-ac94be36d43f"),
            new Guid("1389fba1-73ee-483f-a12c-733dd51d0dba"),
            new Guid("80831dc7-9740-437c-b461-8151c9f85e59"),
            new Guid("6c67d2ff-1fad-45c9-852c-695ce236e84b"),
            new Guid("59ceb1ae-8be7-47f5-9cea-3f43518f121d"),
            new Guid("ba44f819-a4be-4260-a0b1-a1a3f2d5e067"),
            new Guid("9e67a0c7-b01b-459b-ab82-5d978557b099"),
            new Guid("fdad2725-b568-428a-b04d-08eb86ed80ac"),
            new Guid("e8c275b0-c9cb-43e1-a99d-46a1f8b30672"),
            new Guid("c2f8d2b9-3ad1-46f9-bf26-02cbd69b2e75"),
            new Guid("af24cba8-f57f-4464-9906-857b50253318"),
            new Guid("7f4be921-ca17-405b-b62b-8db3cfa5ff49"),
            new Guid("94af857b-0898-4eb8-95ed-37f94a4ae723"),
            new Guid("4c6d35c9-82a3-4198-9de6-a389d5486991"),
            new Guid("5759a3ba-11fa-418f-9407-78af48bdfbb2"),
            new Guid("353a49ac-569e-477c-8d65-e2c49e25dfeb"),
            new Guid("894fc487-7c77-4e51-902b-9037aed251d5"),
            new Guid("a752d598-799c-4df7-9c7d-41e8b7912842"),
            new Guid("e489dcb6-c03b-4a46-8a07-97fbd5739be4"),
            new Guid("454c9856-189f-4a53-a2d5-0691dc34c85e"),
            new Guid("35ab455a-7e71-4315-b09a-093fe7256164"),
            new Guid("80bf50ce-c4f8-4e15-8f54-254174d2b4eb"),
            new Guid("f6c95c62-663f-40ac-aca0-cd4665b9effc"),
            new Guid("2ac850d9-5c70-45c2-9897-517ab571b213"),
            new Guid("853d0f07-9632-42dd-bc7a-d91eae4b8e83"),
            new Guid("ebacc3dc-877d-40ec-b097-d78cafe2262b"),
            new Guid("67892771-adc2-4e78-b052-302ad7d10915"),
            new Guid("ddb18820-96b7-4344-8e12-70c6dce0fcae"),
            new Guid("a13d8c5a-c76c-4df6-91df-fc5bbf8db86d"),
            new Guid("904fc7da-77df-4763-94b9-1ada11aafa4a"),
            new Guid("a8bdff2f-d493-456d-b48e-489fa473d631"),
            new Guid("10ba3bc0-deed-4700-8f25-9e38efa7481b"),
            new Guid("8bc6f591-576a-40ec-a3c6-b9bb70b15d4d"),
            new Guid("fae849c0-9e9c-4a1f-95bd-23da8a254d16"),
            new Guid("bb93bf1b-11fb-4c0e-a227-836047bbc4fc"),
            new Guid("1cd3d615-f117-47f7-a208-b65f73a50ce8"),
            new Guid("96045113-118c-4efd-90c6-96e49a5bcd04"),
            new Guid("19c04ebe-a2ba-4dab-9304-29e82f9f2cf3"),
            new Guid("f6cc44ca-886b-404f-89e2-593e1754d278"),
            new Guid("ff1ec76c-d338-4325-a031-be7efa230cf5"),
            new Guid("61d922d0-4d60-49f1-a6a0-9b6d22d3d8b3"),
            new Guid("e0c70b3c-bee1-4321-87b0-c44f3d8b5f68"),
            new Guid("60e48c95-9d85-4a04-8bed-795bc65b61a4"),
            new Guid("ae32c9f4-40cd-47ca-9bb6-b2434cf6cb6f"),
            new Guid("4853c5ce-6b8a-48ac-94bf-e80cdbcb4c1b"),
            new Guid("9a7daed1-7c2c-4f16-8147-6423d8eea413"),
            new Guid("ad13a201-a1bd-4597-a4e6-90e50cd58e14"),
            new Guid("39b52d1c-23b6-4715-bd86-d7bcd39f3500"),
            new Guid("c4f3d78b-bda4-4110-9eaf-256e0ff4d0b4"),
            new Guid("f3074bf9-eea0-489d-b3f1-b00aebf6593f"),
            new Guid("212a5ec8-3f36-4501-bb46-082d200ba05f"),
            new Guid("124debf1-82b8-4f01-af45-04dd8b821b19"),
            new Guid("af4a7b46-b290-428b-bc92-00b5189d6a46"),
            new Guid("f1d28c5d-6b08-4061-b81f-cde490088e1f"),
            new Guid("b57b3b42-be7f-4e1a-baed-4d41306c384b"),
            new Guid("86ef25d4-f431-4607-be15-f52b551022ff"),
            new Guid("fe80ab68-01e1-4a95-96cf-602ec877ff19"),
            new Guid("3459a8fb-6bca-47ca-971a-1572b684e92e"),
            new Guid("e13cee45-39fa-43ff-ba2a-957294d975bf"),
            new Guid("a4515680-da88-4693-ba85-69c10f8a0896"),
            new Guid("9f221964-a141-4e3c-a37a-aace145e2383"),
            new Guid("ace3b82f-60ff-406d-a644-47f432f93560"),
            new Guid("84c51d0b-3700-409b-9b81-912b548cbadf"),
            new Guid("2b688455-be77-408e-a7b8-efd6d840a36f"),
            new Guid("df54c55b-6381-40a4-9122-bf5a2a03e97f"),
            new Guid("fa7cf0eb-c729-4d56-b783-dcbcbd9f7937"),
            new Guid("afd37b0d-a14e-423a-98c6-a0b30d79e3d3"),
            SystemParameterGroups.Tasks
        };
    }
}
