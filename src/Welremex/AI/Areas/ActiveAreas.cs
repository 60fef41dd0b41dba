/*
 * Which area set is active: none, or areas used for jobs.
 */
namespace Welremex.AI.Areas;

public enum ActiveAreas {
    None = 0,
    Jobs = 1
}
