using Mirror;

public class Generator : NetworkBehaviour {
    public void AddGems(int _gems) {
        if (hasAuthority) {
            PlayerGameStats.localInstance.gemsAmout += _gems;
        }
    }
}
