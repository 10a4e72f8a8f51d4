using System;
using CALNELIA.DTO.Plasma.PhysicalInfo;

namespace CALNELIA.Service.Plasma
{
    public partial interface IPhysicalExaminationService
    {
        PhysicalExamInfoDTO GetPhysicalExamInfoByIDNum(string idNum);
    }

    public partial class PhysicalExaminationService
    {
        /// <summary>The exam page's data of the donor of the ID number: today's registration with its archive;
        /// ArchiveNotFoundException or NoRegistrationException when there is none.</summary>
        public PhysicalExamInfoDTO GetPhysicalExamInfoByIDNum(string idNum)
        {
            var archive = new ArchiveService(UserId).GetArchiveByIdNum(idNum);
            return new PhysicalExamInfoDTO { CurrentRegistration = new RegistrationService(UserId).GetTodayRegistration(archive.Id, true) };
        }
    }
}
