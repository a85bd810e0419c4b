public enum MoveState { Move, AttackMove, Patrol, Attack }
