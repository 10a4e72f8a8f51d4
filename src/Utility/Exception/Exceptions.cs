namespace CALNELIA.Utility.Exception
{
    // Business errors thrown by the services and caught by the controllers; each carries only a message.
    public class AlreadyExistException : System.Exception { public AlreadyExistException() { } public AlreadyExistException(string message) : base(message) { } }
    public class AlreadyHasRevistSampleException : System.Exception { public AlreadyHasRevistSampleException() { } public AlreadyHasRevistSampleException(string message) : base(message) { } }
    public class ArchiveExistException : System.Exception { public ArchiveExistException() { } public ArchiveExistException(string message) : base(message) { } }
    public class ArchiveExistInOtherStation : System.Exception { public ArchiveExistInOtherStation() { } public ArchiveExistInOtherStation(string message) : base(message) { } }
    public class ArchiveNotFoundException : System.Exception { public ArchiveNotFoundException() { } public ArchiveNotFoundException(string message) : base(message) { } }
    public class AuthenticationFailedException : System.Exception { public AuthenticationFailedException() { } public AuthenticationFailedException(string message) : base(message) { } }
    public class BloodSampleHBExistsExceptions : System.Exception { public BloodSampleHBExistsExceptions() { } public BloodSampleHBExistsExceptions(string message) : base(message) { } }
    public class CanNotCreateFailedElectrocardiogramException : System.Exception { public CanNotCreateFailedElectrocardiogramException() { } public CanNotCreateFailedElectrocardiogramException(string message) : base(message) { } }
    public class CanNotCreateFailedXrayRecordException : System.Exception { public CanNotCreateFailedXrayRecordException() { } public CanNotCreateFailedXrayRecordException(string message) : base(message) { } }
    public class CardSnDuplicatedException : System.Exception { public CardSnDuplicatedException() { } public CardSnDuplicatedException(string message) : base(message) { } }
    public class CategoryNotFoundException : System.Exception { public CategoryNotFoundException() { } public CategoryNotFoundException(string message) : base(message) { } }
    public class ElectrocardiogramExpiredException : System.Exception { public ElectrocardiogramExpiredException() { } public ElectrocardiogramExpiredException(string message) : base(message) { } }
    public class EntityNotExistException : System.Exception { public EntityNotExistException() { } public EntityNotExistException(string message) : base(message) { } }
    public class FirstBloodTestDuplicatedException : System.Exception { public FirstBloodTestDuplicatedException() { } public FirstBloodTestDuplicatedException(string message) : base(message) { } }
    public class GoodsGroupFoundException : System.Exception { public GoodsGroupFoundException() { } public GoodsGroupFoundException(string message) : base(message) { } }
    public class GoodsGroupNotFoundException : System.Exception { public GoodsGroupNotFoundException() { } public GoodsGroupNotFoundException(string message) : base(message) { } }
    public class GoodsNotFoundException : System.Exception { public GoodsNotFoundException() { } public GoodsNotFoundException(string message) : base(message) { } }
    public class InternalServerError : System.Exception { public InternalServerError() { } public InternalServerError(string message) : base(message) { } }
    public class InvenstoryShortageException : System.Exception { public InvenstoryShortageException() { } public InvenstoryShortageException(string message) : base(message) { } }
    public class MoreThanOneMainRepositoryException : System.Exception { public MoreThanOneMainRepositoryException() { } public MoreThanOneMainRepositoryException(string message) : base(message) { } }
    public class NetworkFailedError : System.Exception { public NetworkFailedError() { } public NetworkFailedError(string message) : base(message) { } }
    public class NoAwardVindicateException : System.Exception { public NoAwardVindicateException() { } public NoAwardVindicateException(string message) : base(message) { } }
    public class NoCollectingReactionException : System.Exception { public NoCollectingReactionException() { } public NoCollectingReactionException(string message) : base(message) { } }
    public class NoElectrocardiogramException : System.Exception { public NoElectrocardiogramException() { } public NoElectrocardiogramException(string message) : base(message) { } }
    public class NoHBsAgAntibodyInjectException : System.Exception { public NoHBsAgAntibodyInjectException() { } public NoHBsAgAntibodyInjectException(string message) : base(message) { } }
    public class NoHBsAgAntibodyRecordException : System.Exception { public NoHBsAgAntibodyRecordException() { } public NoHBsAgAntibodyRecordException(string message) : base(message) { } }
    public class NoMedicalRecordException : System.Exception { public NoMedicalRecordException() { } public NoMedicalRecordException(string message) : base(message) { } }
    public class NoPhysicalExamException : System.Exception { public NoPhysicalExamException() { } public NoPhysicalExamException(string message) : base(message) { } }
    public class NoQuickCheckResultException : System.Exception { public NoQuickCheckResultException() { } public NoQuickCheckResultException(string message) : base(message) { } }
    public class NoRegistrationException : System.Exception { public NoRegistrationException() { } public NoRegistrationException(string message) : base(message) { } }
    public class NoXRayRecordException : System.Exception { public NoXRayRecordException() { } public NoXRayRecordException(string message) : base(message) { } }
    /// <summary>Something still holds items (Org names what: "dept" users, "children" sub-departments, "role" ...).</summary>
    public class NotEmptyException : System.Exception
    {
        public NotEmptyException() { }
        public NotEmptyException(string org) : base(org + " is not empty") { Org = org; }
        public string Org { get; }
    }
    public class NotEnouthMarksException : System.Exception { public NotEnouthMarksException() { } public NotEnouthMarksException(string message) : base(message) { } }
    /// <summary>The message names what was not found ("plasma ...", "package ..."); Contains tells whether it is that.</summary>
    public class NotFoundException : System.Exception
    {
        public NotFoundException() { }
        public NotFoundException(string message) : base(message) { }
        public bool Contains(string what) => Message.IndexOf(what, System.StringComparison.OrdinalIgnoreCase) >= 0;
    }
    public class NotFoundMainRepositoryException : System.Exception { public NotFoundMainRepositoryException() { } public NotFoundMainRepositoryException(string message) : base(message) { } }
    public class PackageIsNotEnouthException : System.Exception { public PackageIsNotEnouthException() { } public PackageIsNotEnouthException(string message) : base(message) { } }
    public class PersonalInfoNotFoundException : System.Exception { public PersonalInfoNotFoundException() { } public PersonalInfoNotFoundException(string message) : base(message) { } }
    public class PlasmaRecordNotFoundException : System.Exception { public PlasmaRecordNotFoundException() { } public PlasmaRecordNotFoundException(string message) : base(message) { } }
    public class ProducerFoundException : System.Exception { public ProducerFoundException() { } public ProducerFoundException(string message) : base(message) { } }
    public class ProducerNotFoundException : System.Exception { public ProducerNotFoundException() { } public ProducerNotFoundException(string message) : base(message) { } }
    public class ReCheckTestDuplicatedException : System.Exception { public ReCheckTestDuplicatedException() { } public ReCheckTestDuplicatedException(string message) : base(message) { } }
    public class RepositoryInAuditedException : System.Exception { public RepositoryInAuditedException() { } public RepositoryInAuditedException(string message) : base(message) { } }
    public class RepositoryNotFoundException : System.Exception { public RepositoryNotFoundException() { } public RepositoryNotFoundException(string message) : base(message) { } }
    public class RepositoryOutAuditedException : System.Exception { public RepositoryOutAuditedException() { } public RepositoryOutAuditedException(string message) : base(message) { } }
    public class RevistTestDuplicatedException : System.Exception { public RevistTestDuplicatedException() { } public RevistTestDuplicatedException(string message) : base(message) { } }
    public class SampleExpiredException : System.Exception { public SampleExpiredException() { } public SampleExpiredException(string message) : base(message) { } }
    public class SampleNotFoundException : System.Exception { public SampleNotFoundException() { } public SampleNotFoundException(string message) : base(message) { } }
    public class SampleTestResultNotFoundException : System.Exception { public SampleTestResultNotFoundException() { } public SampleTestResultNotFoundException(string message) : base(message) { } }
    public class SpotCheckTestDuplicatedException : System.Exception { public SpotCheckTestDuplicatedException() { } public SpotCheckTestDuplicatedException(string message) : base(message) { } }
    public class TitleBeenUsedException : System.Exception { public TitleBeenUsedException() { } public TitleBeenUsedException(string message) : base(message) { } }
    public class UpdatePassNoMarchRuleException : System.Exception { public UpdatePassNoMarchRuleException() { } public UpdatePassNoMarchRuleException(string message) : base(message) { } }
    public class UserAlreadyExistException : System.Exception { public UserAlreadyExistException() { } public UserAlreadyExistException(string message) : base(message) { } }
    public class UserNotExistException : System.Exception { public UserNotExistException() { } public UserNotExistException(string message) : base(message) { } }
    public class WrongFingerPlanException : System.Exception { public WrongFingerPlanException() { } public WrongFingerPlanException(string message) : base(message) { } }
    public class XrayRecordExpiredException : System.Exception { public XrayRecordExpiredException() { } public XrayRecordExpiredException(string message) : base(message) { } }
}
