/*
 * Stand-in for the PIN pad's Windows library SvkPos.dll (a device), built as libSvkPos.so.
 * What the customer does at the pad is chosen per transaction in the folder $TALVEREL_RUN
 * (default /tmp/talverel), as for the reader stand-in:
 *   pin      the digits the customer keys; missing or empty: none keyed (negative return)
 *   account  the account the customer picks in svkGetAccount, 1 = first (the default)
 *   card     the inserted card, "<how> <card number>" (the pad takes the card number from it)
 * PIN block: ISO 9564 format 0, as 16 hex digits: "0", the PIN length, the digits and F up to
 * 16 nibbles, XOR "0000" and the 12 rightmost card-number digits before the check digit. For a
 * cash IC card (type 2) the card number read from the card comes first. The host stand-in
 * computes the same block from the card's PIN.
 */
#include <ctype.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* The word-th blank-separated word of the file name in the run folder; 0 when there is none. */
static int read_word(const char *name, int word, char *out, int size)
{
    const char *dir = getenv("TALVEREL_RUN");
    char path[512];
    snprintf(path, sizeof path, "%s/%s", dir && *dir ? dir : "/tmp/talverel", name);
    FILE *file = fopen(path, "r");
    if (!file)
        return 0;
    int found = 0;
    for (int i = 0; i <= word && fscanf(file, "%63s", out) == 1; i++)
        found = i == word;
    fclose(file);
    return found && (int)strlen(out) < size;
}

static int pin_block(int type, const char *digits, int len, char *out)
{
    char pan[64], pin_field[32], pan_field[17] = "0000";
    if (!read_word("card", 1, pan, sizeof pan) || strlen(pan) < 13)
        return -2;
    if (len < 4 || len > 12)
        return -3;
    for (int i = 0; i < len; i++)
        if (!isdigit((unsigned char)digits[i]))
            return -3;
    snprintf(pin_field, sizeof pin_field, "0%X%.*sFFFFFFFFFFFFFF", len, len, digits);
    strncpy(pan_field + 4, pan + strlen(pan) - 13, 12);
    out[0] = 0;
    if (type == 2)
        strcpy(out, pan);
    char *block = out + strlen(out);
    for (int i = 0; i < 16; i++) {
        char a[2] = {pin_field[i], 0}, b[2] = {pan_field[i], 0};
        sprintf(block + i, "%X", (int)(strtol(a, 0, 16) ^ strtol(b, 0, 16)));
    }
    return 0;
}

int svkGetPin(int input_amt, int type, char *output_msg)
{
    char pin[64];
    if (!read_word("pin", 0, pin, sizeof pin))
        return -1;
    return pin_block(type, pin, (int)strlen(pin), output_msg);
}

int svkGetPinKIOSK(int type, int passwd_raw_len, const char *passwd_raw_data, char *out_data)
{
    return pin_block(type, passwd_raw_data, passwd_raw_len, out_data);
}

/* accounts: 16-character accounts, each followed by byte 30. out: "0", the chosen index, the
 * account. */
int svkGetAccount(int input_amt, int type, const char *accounts, char *out)
{
    char word[64];
    int choice = read_word("account", 0, word, sizeof word) ? atoi(word) : 1;
    if (!accounts || choice < 1 || choice > 9)
        return -1;
    for (int i = 0; i < choice; i++)
        if (accounts[i * 17 + 16] != 30)
            return -1;
    sprintf(out, "0%d%.16s", choice, accounts + (choice - 1) * 17);
    return 0;
}
