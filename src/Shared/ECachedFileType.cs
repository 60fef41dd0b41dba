/*
 * Kinds of cached file, stored as a byte. Textures come in separate linear and gamma variants for
 * blocks, NPCs and monsters.
 */
namespace Shared;

public enum ECachedFileType : byte {
    Invalid = 0,
    Binary = 1,
    BlockTextureLinear = 2,
    BlockTextureGamma = 3,
    Icon = 4,
    NPCTextureLinear = 5,
    NPCTextureGamma = 6,
    WaterTexture = 7,
    Mesh = 8,
    Audio = 9,
    MonsterTextureLinear = 10,
    MonsterTextureGamma = 11
}
