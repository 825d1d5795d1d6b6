/* MD5 (RFC 1321) for the headset simulator's file directory checksums. */
#ifndef HEADSET_SIM_MD5_H
#define HEADSET_SIM_MD5_H
#include <stddef.h>
#include <stdint.h>
void md5_digest(const uint8_t *data, size_t len, uint8_t out[16]);
#endif
