public class DamageHandler
{
public enum ConditionComparison { None }
public enum ConditionType { None }
}
