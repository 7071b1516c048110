/// <summary>
/// Contract for enemies that can be killed through one call.
/// </summary>
public interface IEnemy
{
    void Die();
}
