/*
 * Holds a person's identity-document details, such as ID number and type, name, gender, birthday,
 * address parts and document dates. Photo data is kept as paths, URLs and Base64 strings. Age is
 * the only computed member, worked out from Birthday against the local clock.
 */
using CALNELIA.Utility;
using CALNELIA.Utility.Enum;
using CALNELIA.Web.Models;
using System;
using Newtonsoft.Json;

namespace CALNELIA.Web.Areas.Regist.Models
{
    public class PersonalInfoModel : ModelBase
    {
        public string IDNum { get; set; }
        public string IDType { get; set; }
        public string Name { get; set; }
        public string Race { get; set; }
        public GenderEnum Gender { get; set; }
        public MarriedEnum Married { get; set; }
        public DateTime Birthday { get; set; }
        public string Province { get; set; }

        public string County { get; set; }
        public string Zipcode { get; set; }
        public string IDAddress { get; set; }
        public string IDPhoto { get; set; }
        public string IDPhotoBase64 { get; set; }
        public DateTime IDExpireDate { get; set; }
        public DateTime Updated { get; set; }
        public string PlasmaCard { get; set; }
        public string SupplyNum { get; set; }
        public string Organization { get; set; }
        public DateTime? IdBeginDate { get; set; }
        public string PictureBase64 { get; set; }

        public int Age
        {
            get
            {
                // Starts one below the year difference and adds one back once this year's birthday
                // is reached. Born 1990-06-15: on 2024-06-15 it gives 33, then the same month with
                // 15 >= 15 gives 34; on 2024-03-01 it stays 33. A 29 February birthday only counts
                // from 1 March in non-leap years. An unset Birthday (year 1) gives a very large
                // age.
                var age = DateTime.Now.Year - Birthday.Year - 1;

                if (DateTime.Now.Month > Birthday.Month)
                {
                    age++;
                }
                else if (DateTime.Now.Month == Birthday.Month)
                {
                    if (DateTime.Now.Day >= Birthday.Day)
                    {
                        age++;
                    }
                }

                return age;
            }
        }

        public string FacePice { get; set; }

        public string PicUrl { get; set; }

        public string PlasmaCardUrl { get; set; }

        public string PlasmaCardUrlBase64 { get; set; }
    }
}
