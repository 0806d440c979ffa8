//아케이드 모드 (랭킹 보드 순서, SetArcadeScore의 번호)
public enum Arcade
{
    Total = 0,
    Challenge = 1,
    NoMercy = 2,
    SuddenDeath = 3,
    DoubleStep = 4,
    OffBeat = 5,
    DONT_STOP_ME_NOW = 6
}
