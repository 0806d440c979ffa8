//블록 종류
//단색 Y, R, G, B (1~4: 색별 배열의 (int)block - 1 번째), 그 조합(BlockAdd가 값 순서대로 이어 붙인 이름), 장애물, 별자리 아이템("ITEM_" + ZODIAC 이름)
public enum Block
{
    NONE = 0,
    Y = 1, R = 2, G = 3, B = 4,
    YR, YG, YB, RG, RB, GB,
    YRG, YRB, YGB, RGB,
    YRGB,
    OBSTACLE,
    ITEM_ARIES, ITEM_TAURUS, ITEM_GEMINI, ITEM_CANCER, ITEM_LEO, ITEM_VIRGO,
    ITEM_LIBRA, ITEM_SCORPIUS, ITEM_SAGITTARIUS, ITEM_CAPRICORNUS, ITEM_AQUARIUS, ITEM_PISCES
}
